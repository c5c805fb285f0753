using QuasaLor.Core.Cleaning;

namespace QuasaLor.Platform.Git;

/// <summary>What the scan offers and what it names on the way past.</summary>
public sealed record WorktreeScanResult(
    IReadOnlyList<CleanupItem> Offered,
    IReadOnlyList<KeptWorktree> Kept)
{
    /// <summary>Nothing at all - what a clean machine, and every unreadable one, says.</summary>
    public static readonly WorktreeScanResult Nothing =
        new([], []);
}
