using System.IO;

namespace QuasaLor.Core.Cleaning;

/// <summary>One item a module found. The plan names each of these in the review.</summary>
public sealed record CleanupItem(
    string Path,
    long Size,
    string? Note = null,
    bool SelectedByDefault = true,
    /// <summary>The repository this Conductor worktree belongs to, linked again after removal.</summary>
    string? WorktreeOf = null,
    /// <summary>For items this process cannot remove: the backup action it performs. Set and not elevated
    /// means the plan offers "Clean all, including protected" and Review lists the item.</summary>
    string? ElevatedAction = null)
{
    /// <summary>
    /// Trailing backslashes are trimmed first, so a folder path such as C:\Cache\ gives "Cache"
    /// rather than an empty name.
    /// </summary>
    public string Name => System.IO.Path.GetFileName(Path.TrimEnd('\\'));
}
