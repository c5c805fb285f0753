using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Localization;
using QuasaLor.Platform.Cleaning;
using QuasaLor.Platform.Elevation;

namespace QuasaLor.Platform.Junk;

/// <summary>
/// Removes the Junk filter's selected items.
///
/// Items without an elevated action go through <see cref="Cleaner"/>; the rest go to the
/// elevated helper in one call. An item the helper gave no result for is a per-item failure,
/// never a crash and never a silent success.
/// </summary>
public sealed class JunkCleanup(Cleaner cleaner, Func<ElevatedRequest, Action<string>?, CancellationToken, Task<ElevatedResult?>> elevate)
{
    /// <summary>The production elevation path: the elevated helper at the given path.</summary>
    public static Func<ElevatedRequest, Action<string>?, CancellationToken, Task<ElevatedResult?>> Helper(
            string helperPath, string workFolder) =>
        (request, line, cancel) => ElevatedClient.RunAsync(helperPath, request, workFolder, cancel, line);

    public async Task<RemovalReport> RunAsync(IReadOnlyList<CleanupItem> items, RemovalMode mode,
        IReadOnlySet<string>? acknowledgedForGood = null, Action<CleaningStep>? progress = null,
        CancellationToken cancel = default)
    {
        // Each item goes to exactly one list, so the two lists together cover all items once.
        var plain = items.Where(item => item.ElevatedAction is null).ToList();
        var machine = items.Where(item => item.ElevatedAction is not null).ToList();

        var report = await cleaner.RemoveAsync(plain, mode, acknowledgedForGood,
            step => progress?.Invoke(new CleaningStep(step.Done, items.Count, step.Current)), cancel);

        // A cancel during the plain phase stops the run before the helper starts; the plain
        // results are still returned.
        if (machine.Count == 0 || cancel.IsCancellationRequested) return report;

        progress?.Invoke(new CleaningStep(plain.Count, items.Count, machine[0].Path));

        // One helper call for every machine task; the helper streams which one is running, so
        // progress moves between those tasks rather than sitting still until the end.
        var current = 0;
        var result = await elevate(
            new ElevatedRequest(machine.Select(item => new ElevatedTask(item.ElevatedAction!)).ToList()),
            line =>
            {
                // The first item whose path prefixes the line wins. A line that matches none keeps
                // the last index, so progress never jumps back to zero.
                var index = machine.FindIndex(item => line.StartsWith(item.Path, StringComparison.OrdinalIgnoreCase));
                if (index >= 0) current = index;
                progress?.Invoke(new CleaningStep(plain.Count + current, items.Count, line));
            }, cancel);

        // The results are merged only after the helper returns, so every machine item ends up as
        // either removed or failed.
        Merge(report, machine, result);
        // Always ends on a full count, even if some items failed.
        progress?.Invoke(new CleaningStep(items.Count, items.Count, ""));
        return report;
    }

    private static void Merge(RemovalReport report, IReadOnlyList<CleanupItem> machine, ElevatedResult? result)
    {
        foreach (var item in machine)
        {
            // Missing from the result — no result at all, or none for this task — is not a success.
            var task = result?.Tasks.FirstOrDefault(task => task.Action == item.ElevatedAction);
            if (task is null)
            {
                // A null result means the helper was declined; a result without this task is
                // reported as a missing helper. Both are recorded as Locked.
                report.Failures.Add(new RemovalFailure(item.Path,
                    L10n.Core(result is null ? "windows.junk.system.declined" : "windows.junk.system.noHelper"),
                    RemovalFailureKind.Locked));
                continue;
            }

            // Bytes are counted whatever the status, so a partial failure still adds what it
            // freed.
            report.Bytes += task.Bytes;
            switch (task.Status)
            {
                case ElevatedTaskStatus.Done:
                    report.Removed.Add(new RemovedItem(item.Path, task.Bytes, RemovalOutcome.RemovedForGood, item.Path));
                    break;
                case ElevatedTaskStatus.Refused:
                    report.Failures.Add(new RemovalFailure(item.Path, L10n.Core("windows.junk.system.refused"),
                        RemovalFailureKind.SafetyRefusal));
                    break;
                default:
                    var cause = task.Failures.FirstOrDefault();
                    report.Failures.Add(new RemovalFailure(item.Path,
                        cause?.Reason ?? L10n.Core("windows.junk.system.refused"),
                        cause?.Kind ?? RemovalFailureKind.Other, Partial: task.Bytes > 0));
                    break;
            }
        }
    }
}
