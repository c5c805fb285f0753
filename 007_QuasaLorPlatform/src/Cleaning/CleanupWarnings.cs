using QuasaLor.Core.Cleaning;
using QuasaLor.Platform.Files;

namespace QuasaLor.Platform.Cleaning;

/// Warnings shown before a clean: items the Recycle Bin won't keep, whether any of them
/// has no bin at all, and items in cloud-provider folders.
public sealed record CleanupWarningList(IReadOnlyList<CleanupItem> TooBig,
                                        bool NoRecycleBin,
                                        IReadOnlyList<CleanupItem> Cloud);

/// Worktree items and items with an elevated action get no warning here.
public static class CleanupWarnings
{
    /// Cloud files reparse tags.
    const uint TagCloudMask = 0xFFFF_0FFF;
    const uint TagCloud = 0x9000_001A;

    public static CleanupWarningList For(IReadOnlyList<CleanupItem> items, RemovalMode mode,
                                         IRecycleBinAdvisor bin)
    {
        // Worktrees and elevated actions are left out, so they are never listed under either
        // warning.
        var local = items.Where(item => item.WorktreeOf is null && item.ElevatedAction is null)
                         .ToList();
        // Only bin mode can be refused by the bin; in permanent mode the too-big list is empty.
        var verdicts = mode == RemovalMode.Recycle
            ? local.Select(item => (item, bin.Judge(item.Path, item.Size)))
                   .Where(pair => pair.Item2 != BinVerdict.GoesThere).ToList()
            : [];

        return new(verdicts.Select(pair => pair.item).ToList(),
                   verdicts.Any(pair => pair.Item2 == BinVerdict.NoBin),
                   local.Where(item => IsOnCloudDrive(item.Path)).ToList());
    }

    static bool IsOnCloudDrive(string path)
    {
        var resolved = PathResolver.Resolve(path);
        // The mask clears the cloud tag's variant bits, so every cloud-provider tag compares equal
        // to the base value; a missing path never counts as cloud.
        return resolved.Exists && (resolved.ReparseTag & TagCloudMask) == TagCloud;
    }
}
