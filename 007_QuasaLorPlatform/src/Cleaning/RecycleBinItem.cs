namespace QuasaLor.Platform.Cleaning;

/// One thing in the Recycle Bin: where it came from, its size, when it was deleted
/// and where it is stored.
public sealed record RecycleBinItem(
    string OriginalPath,
    long Size,
    DateTime DeletedAt,
    string Stored)
{
    /// The root of the stored path.
    public string Drive => Path.GetPathRoot(Stored) ?? "";
}

/// What one pass through the Recycle Bin removed and what it left.
public sealed record RecycleBinReport(IReadOnlyList<RecycleBinItem> Removed, IReadOnlyList<RecycleBinItem> Left);
