/*
 * Collects one removal run's results for a single mode: removed items with their outcome, failures
 * with a kind and a partial flag, and a byte total.
 */
namespace QuasaLor.Core.Cleaning;


/// <summary>
/// Final defaults to empty, so ToRecycleBin yields an empty string for a recycled item recorded
/// without it.
/// </summary>
public sealed record RemovedItem(string Path, long Bytes, RemovalOutcome Outcome, string Final = "");

public sealed record RemovalFailure(
    string Path,
    string Reason,
    RemovalFailureKind Kind = RemovalFailureKind.Other,
    bool Partial = false);

public sealed class RemovalReport(RemovalMode mode)
{
    public RemovalMode Mode { get; } = mode;
    public List<RemovedItem> Removed { get; } = [];
    public List<RemovalFailure> Failures { get; } = [];

    /// <summary>
    /// Set by callers, not computed from Removed.
    /// </summary>
    public long Bytes { get; set; }

    /// <summary>Final locations of the items that were sent to the Recycle Bin.</summary>
    public IEnumerable<string> ToRecycleBin =>
        Removed.Where(item => item.Outcome == RemovalOutcome.ToRecycleBin).Select(item => item.Final);
}
