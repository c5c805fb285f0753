namespace QuasaLor.Core.Disk;

/// <summary>One kind of volume-level housekeeping file, tallied across a source.</summary>
public sealed record VolumeJunkGroup(VolumeJunkKind Kind, int Count, long Size, IReadOnlyList<string> Paths);

/// <summary>The rules for recognising volume-level housekeeping files and the folders a walk skips.</summary>
public static class VolumeJunk
{
    /// <summary>The magic number an AppleDouble file starts with.</summary>
    const int AppleDoubleMagic = 0x00051607;

    /// <summary>Whether a file with this name is one we clean. <c>.DS_Store</c> exact, <c>._</c> as a prefix.</summary>
    public static VolumeJunkKind? KindOf(string fileName)
    {
        // Thumbs.db is matched in any case, but .DS_Store and the "._" prefix are case-sensitive,
        // so ".ds_store" or "._" variants in other cases return null.
        if (fileName.Equals("Thumbs.db", StringComparison.OrdinalIgnoreCase)) return VolumeJunkKind.Thumbnails;
        if (fileName.Equals(".DS_Store", StringComparison.Ordinal)) return VolumeJunkKind.DsStore;
        // The length check keeps a file named exactly "._" from counting, since there is no name
        // after the prefix for it to shadow.
        if (fileName.StartsWith("._", StringComparison.Ordinal) && fileName.Length > 2) return VolumeJunkKind.AppleDouble;
        // Null means the file is left alone. Names that merely contain these strings, such as
        // "x.DS_Store", are not matched.
        return null;
    }

    /// <summary>Whether a file's first four bytes are the AppleDouble magic. A start too short to be checked is not one.</summary>
    public static bool IsAppleDouble(ReadOnlySpan<byte> start)
        => start.Length >= 4 && ((start[0] << 24) | (start[1] << 16) | (start[2] << 8) | start[3]) == AppleDoubleMagic;

    /// <summary>Whether a walk descends into a folder of this name. System Volume Information and the Recycle Bin are skipped.</summary>
    public static bool Enters(string folderName)
        => !folderName.Equals("System Volume Information", StringComparison.OrdinalIgnoreCase)
           && !folderName.Equals("$RECYCLE.BIN", StringComparison.OrdinalIgnoreCase);
}

/// <summary>The kinds of volume-level housekeeping files: Windows thumbnails, the Mac's folder and
/// resource files, and its trash folders.</summary>
public enum VolumeJunkKind
{
    Thumbnails,
    DsStore,
    AppleDouble,
    Trash,
}
