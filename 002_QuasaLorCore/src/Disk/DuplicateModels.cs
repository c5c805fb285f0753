using QuasaLor.Core.Cleaning;
using System.IO;

namespace QuasaLor.Core.Disk;

/// <summary>
/// One copy of a file, with what it really costs.
///
/// <c>Room</c> is the room that only belongs to this copy. A clone shares
/// its data with the other copies, so deleting it frees nothing.
/// </summary>
public sealed record DuplicateFile(
    string Path,
    long Size,
    long Room,
    DateTime? Created = null,
    DateTime? Modified = null,
    bool IsClone = false)
{
    /// <summary>
    /// GetFileName takes the text after the last directory separator, so a path ending in a
    /// separator yields an empty name rather than the folder's name.
    /// </summary>
    public string Name => System.IO.Path.GetFileName(Path);
    /// <summary>
    /// GetDirectoryName gives null for a root path such as "C:\" and for a null Path, so the empty
    /// string keeps Folder non-null for display and grouping. A bare file name with no directory
    /// part already gives an empty string.
    /// </summary>
    public string Folder => System.IO.Path.GetDirectoryName(Path) ?? "";

    /// <summary>
    /// Room of zero and not a clone: the file has no allocation of its own
    /// beyond the data it shares with the other names.
    /// </summary>
    public bool HasOtherNames => Room == 0 && !IsClone;

    /// <summary>What deleting this copy hands back to the filesystem.</summary>
    public long FreedBytes => IsClone ? 0 : Room;

    /// <summary>This copy as a row for the cleaner to delete.</summary>
    public CleanupItem AsCleanupItem => new(Path, FreedBytes);
}

/// <summary>
/// A set of files holding the same content, in first-found order.
/// </summary>
public sealed record DuplicateGroup(
    string Id,
    long Size,
    IReadOnlyList<DuplicateFile> Files)
{
    /// <summary>
    /// The kind of file the set holds, judged from its first file when the
    /// set is made.
    /// </summary>
    public DuplicateKind Kind { get; } =
        Files.Count > 0 ? DuplicateKinds.Of(Files[0].Path) : DuplicateKind.Any;

    /// <summary>The copy kept: the first one found.</summary>
    public DuplicateFile Keeper => Files[0];

    /// <summary>The copies a cleanup is offered.</summary>
    public IEnumerable<DuplicateFile> Copies => Files.Skip(1);

    /// <summary>
    /// The set's name is the keeper's file name, so Files must hold at least one file: with none,
    /// Keeper indexes past the end and throws, even though Kind allows an empty set.
    /// </summary>
    public string Name => Keeper.Name;

    /// <summary>
    /// What cleaning every copy would give back: each copy's own room, and
    /// none for a clone.
    /// </summary>
    public long ReclaimableBytes => Copies.Sum(file => file.FreedBytes);

    /// <summary>
    /// The copies recommended for deletion: all but the keeper, minus those
    /// whose deletion gives back nothing.
    /// </summary>
    public IReadOnlyList<string> DefaultSelection =>
        Copies.Where(file => file.FreedBytes > 0).Select(file => file.Path).ToList();

    /// <summary>
    /// The copies in <paramref name="selected"/>, as rows for the cleaner.
    /// The keeper is left out whatever the set says, so asking to remove every
    /// copy still leaves one file.
    /// </summary>
    public IReadOnlyList<CleanupItem> RemovalItems(IReadOnlySet<string> selected) =>
        Copies
            .Where(file => selected.Contains(file.Path)
                && !string.Equals(file.Path, Keeper.Path, StringComparison.OrdinalIgnoreCase))
            .Select(file => file.AsCleanupItem)
            .ToList();
}
