/*
 * Checks a tune-up round run for an elevated task: the action tune-<name> picks a tune-up task,
 * which runs through an ITuneUpRunner while progress lines go to a file the app reads back. A
 * finished run writes a start line and a result line, a failure keeps the runner's exit code and
 * time, and tune-Icons or a name with no task is refused before any file is written.
 */
using QuasaLor.Core.TuneUp;
using QuasaLor.Platform.Elevation;
using QuasaLor.Platform.TuneUp;

namespace QuasaLor.Tests;

public sealed class TuneUpRoundTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temporary folder, deleted with its contents on Dispose.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("quasalor-tuneup-").FullName;
    private string Progress => Path.Combine(_folder, "request.json.progress");

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    [Fact]
    public void AnAdminTaskWritesItsStartAndEndLinesForTheAppToReadBack()
    {
        var result = new TuneUpRound(new DemoTuneUp(0), Progress).Run(new ElevatedTask("tune-Components"));

        Assert.Equal(ElevatedTaskStatus.Done, result.Status);
        Assert.Equal(0, result.ExitCode);
        // Lines are parsed the way the app reads them: the first names the task with no result
        // yet, the second holds the finished result.
        var lines = File.ReadAllLines(Progress).Select(TuneUpTasks.ParseLine).ToList();
        Assert.Equal((TuneUpTaskId.Components, (TuneUpResult?)null), lines[0]);
        Assert.True(lines[1]!.Value.Result!.Succeeded);
        Assert.Equal(2, lines.Count);
    }

    [Fact]
    public void AFailedRunIsReportedWithItsExitCodeAndTime()
    {
        // Fixed returns a set result for any task, so exit code 3 and 1,500 ms must reach the
        // round's result unchanged, with the status Failed.
        var runner = new Fixed(new TuneUpResult(TuneUpTaskId.CheckDisk, false, 3, TimeSpan.FromMilliseconds(1500)));

        var result = new TuneUpRound(runner, Progress).Run(new ElevatedTask("tune-CheckDisk"));

        Assert.Equal(ElevatedTaskStatus.Failed, result.Status);
        Assert.Equal((3, 1500L), (result.ExitCode, result.Milliseconds));
    }

    [Theory]
    [InlineData("tune-Icons")]
    [InlineData("tune-Nothing")]
    public void UnknownOrUserLevelTasksAreRefusedWithoutWritingProgress(string action)
    {
        var result = new TuneUpRound(new DemoTuneUp(0), Progress).Run(new ElevatedTask(action));

        Assert.Equal(ElevatedTaskStatus.Refused, result.Status);
        Assert.False(File.Exists(Progress));
    }

    private sealed class Fixed(TuneUpResult result) : ITuneUpRunner
    {
        public TuneUpResult Run(TuneUpTaskId id, CancellationToken cancel = default) => result;
    }
}
