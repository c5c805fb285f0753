namespace QuasaLor.Core.Cleaning;

using QuasaLor.Core.Localization;

/// <summary>One group of removable items, as presented in the junk list. An item may
/// appear in several groups (a node_modules folder can be both an artifact and a stale
/// dependency); selection reasons at the item level.</summary>
public sealed record JunkGroup(JunkRule Rule, IReadOnlyList<CleanupItem> Items)
{
    public string Id => Rule.Id;
    public long TotalSize => Items.TotalSize();

    /// <summary>Items the group-level "select" should touch; worktrees opt in per item.</summary>
    public IEnumerable<CleanupItem> BulkSelectable => Items.Where(item => item.WorktreeOf == null || item.SelectedByDefault);

    /// <summary>
    /// Re-sorts the whole list largest first after appending; the list is not deduplicated, so an
    /// item added twice appears twice.
    /// </summary>
    public JunkGroup Adding(IEnumerable<CleanupItem> more) => this with
    {
        Items = Items.Concat(more).OrderByDescending(item => item.Size).ToList()
    };

    /// <summary>
    /// Matching is by exact path string, using whatever comparer the given set carries.
    /// </summary>
    public JunkGroup Removing(IReadOnlySet<string> paths) => this with
    {
        Items = Items.Where(item => !paths.Contains(item.Path)).ToList()
    };
}

/// <summary>The few biggest non-empty groups.</summary>
public static class JunkSummary
{
    /// <summary>
    /// Empty groups are dropped before ranking. For sizes 5, 0, 9 and a count of 2, this returns 9
    /// then 5.
    /// </summary>
    public static IReadOnlyList<JunkGroup> Top(IEnumerable<JunkGroup> groups, int count = 4) =>
        groups.Where(group => group.TotalSize > 0).OrderByDescending(group => group.TotalSize).Take(count).ToList();
}

/// <summary>A worktree left behind, and why — surfaced so "0 removed" never feels unexplained.</summary>
public sealed record KeptWorktree(string Path, long Size, WorktreeKeptReason Reason)
{
    /// <summary>
    /// Trimming trailing backslashes first keeps "C:\w\tree\" from yielding an empty name.
    /// </summary>
    public string Name => System.IO.Path.GetFileName(Path.TrimEnd('\\'));
}

public static class WorktreeKeptReasons
{
    /// <summary>
    /// Any reason without its own case, including values added later, falls back to the
    /// could-not-verify text.
    /// </summary>
    public static string Title(this WorktreeKeptReason reason) => reason switch
    {
        WorktreeKeptReason.Uncommitted => L10n.Core("core.worktree.kept.uncommittedChanges"),
        WorktreeKeptReason.Unmerged => L10n.Core("core.worktree.kept.notMerged"),
        WorktreeKeptReason.Locked => L10n.Core("core.worktree.kept.locked"),
        WorktreeKeptReason.InUse => L10n.Core("core.worktree.kept.inUse"),
        WorktreeKeptReason.Active => L10n.Core("core.worktree.kept.usedRecently"),
        WorktreeKeptReason.NestedRepository => L10n.Core("core.worktree.kept.hasSubmodules"),
        _ => L10n.Core("core.worktree.kept.couldNotVerify")
    };
}

public static class CleanupItems
{
    /// <summary>
    /// Sums with checked long arithmetic, so an overflowing total throws instead of wrapping; empty
    /// input gives 0.
    /// </summary>
    public static long TotalSize(this IEnumerable<CleanupItem> items) => items.Sum(item => item.Size);
}
