/*
 * Runs one administrator task. An action with no matching checkup, or with one that needs no
 * administrator, is refused and named in the result. Otherwise start and done lines around the
 * runner's work go to the progress file, and the outcome, exit code and duration are returned.
 */
using QuasaLor.Core.TuneUp;
using QuasaLor.Platform.Elevation;

namespace QuasaLor.Platform.TuneUp;

/// <summary>
/// Runs one checkup that needs an administrator, writing its start
/// and end to the progress file.
/// </summary>
public sealed class TuneUpRound(ITuneUpRunner runner, string progressPath)
{
    public ElevatedTaskResult Run(ElevatedTask task)
    {
        var work = TuneUpTasks.OfAction(task.Action);
        if (work is null || !work.NeedsAdmin)
            return new ElevatedTaskResult(task.Action, ElevatedTaskStatus.Refused,
                0, [], [], [task.Action]);

        Say(TuneUpTasks.StartLine(work.Id));

        var result = runner.Run(work.Id);

        Say(TuneUpTasks.DoneLine(result));

        return new ElevatedTaskResult(task.Action,
            result.Succeeded ? ElevatedTaskStatus.Done : ElevatedTaskStatus.Failed,
            0, [], [], [], ExitCode: result.ExitCode, Milliseconds: (long)result.Took.TotalMilliseconds);
    }

    private void Say(string line) => ElevatedFiles.Say(progressPath, line);
}
