using QuasaLor.Core.Cleaning;
using QuasaLor.Painel.Components;
using QuasaLor.Platform.Cleaning;

namespace QuasaLor.App.Channels;

/// <summary>
/// What the confirmation sheet says before a cleanup and what it reports
/// after one, the same for every channel.
/// </summary>
internal static class CleanupFlow
{
    /// <summary>
    /// Groups of items put into the sheet's own lines: only the items the
    /// channel says are picked, counted and sized, and only the groups that
    /// keep at least one.
    /// </summary>
    public static IReadOnlyList<CleanupLine> Lines(
        IEnumerable<(string Group, string What, IReadOnlyList<CleanupItem> Items)> groups,
        Func<CleanupItem, bool> picked) =>
        groups
            .Select(group => (group.Group, group.What, Items: group.Items.Where(picked).ToList()))
            .Where(group => group.Items.Count > 0)
            .Select(group => new CleanupLine(group.Group, group.What, group.Items.Count, CleanupItems.TotalSize(group.Items)))
            .ToList();

    /// <summary>The asking, carrying what else the removal would do that taking the line would not show.</summary>
    public static async Task<CleanupSummary> Summary(
        IReadOnlyList<CleanupLine> lines,
        IReadOnlyList<CleanupItem> items,
        RemovalMode mode)
    {
        // Working out the warnings runs on the thread pool, which keeps it off the calling thread,
        // because it asks the recycle bin advisor about every item.
        var warnings = await Task.Run(() => CleanupWarnings.For(items, mode, new RecycleBinAdvisor()));
        return new CleanupSummary(lines, Warned(warnings.TooBig), warnings.NoRecycleBin, Warned(warnings.Cloud));
    }

    private static IReadOnlyList<WarnedItem> Warned(IReadOnlyList<CleanupItem> items) =>
        items.Select(item => new WarnedItem(item.Path, item.Size)).ToList();

    /// <summary>
    /// What a removal failed to remove, in the sheet's own terms.
    /// </summary>
    public static IReadOnlyList<Painel.Components.RemovalFailure> Failures(RemovalReport report) =>
        report.Failures.Select(failure => new Painel.Components.RemovalFailure(failure.Path, failure.Reason)).ToList();
}
