using QuasaLor.App.Channels;
using QuasaLor.Core.Localization;
using QuasaLor.Core.TuneUp;
using QuasaLor.Platform.Elevation;
using QuasaLor.Platform.TuneUp;

namespace QuasaLor.Tests;

public sealed class TuneUpScreenTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("quasalor-tuneup-screen-").FullName;

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    [Fact]
    public void TheScreenHearsEachAdminTaskStartAndEndAndTheSummaryGivesTheSameVerdict()
    {
        var request = Path.Combine(_folder, "elevated-1.json");
        var round = new TuneUpRound(new Exits(), ElevatedFiles.ProgressPath(request));
        var machine = TuneUpTasks.All.Where(task => task.Id is TuneUpTaskId.Components or TuneUpTaskId.CheckDisk).ToList();
        ElevatedFiles.WriteResult(ElevatedFiles.ResultPath(request),
            new ElevatedResult(machine.Select(task => round.Run(new ElevatedTask(task.HelperAction))).ToList()));

        // What the screen's Heard makes of the helper's lines, in order: a start names the task now
        // running, an end carries its result.
        var heard = File.ReadAllLines(ElevatedFiles.ProgressPath(request))
            .Select(TuneUpTasks.ParseLine).Where(line => line is not null).Select(line => line!.Value).ToList();
        Assert.Equal([(TuneUpTaskId.Components, false), (TuneUpTaskId.Components, true), (TuneUpTaskId.CheckDisk, false), (TuneUpTaskId.CheckDisk, true)],
            heard.Select(line => (line.Id, line.Result is not null)));
        Assert.Equal([true, false], heard.Where(line => line.Result is not null).Select(line => line.Result!.Succeeded));

        // A task the screen did not hear is judged from the summary, and comes to the same verdict.
        var summary = ElevatedFiles.ReadResult(ElevatedFiles.ResultPath(request));
        foreach (var task in machine)
        {
            var found = summary.Tasks.First(found => found.Action == task.HelperAction);
            Assert.Equal(heard.Last(line => line.Id == task.Id).Result!.Succeeded, TuneUpTasks.Succeeded(task.Id, found.ExitCode ?? -1));
        }
    }

    [Theory]
    [InlineData(59, "59 s")]
    [InlineData(60, "1 min")]
    [InlineData(119, "1 min")]
    [InlineData(600, "10 min")]
    public void ATaskTakesSecondsUnderAMinuteAndWholeMinutesFromThere(int seconds, string shown)
    {
        L10n.Language = "en";
        Assert.Equal(shown, TuneUpChannel.Estimate(seconds));
    }

    /// <summary>DISM asks for a restart after a clean-up that worked; chkdsk could not check.</summary>
    private sealed class Exits : ITuneUpRunner
    {
        public TuneUpResult Run(TuneUpTaskId id, CancellationToken cancel = default)
        {
            var exit = id == TuneUpTaskId.Components ? 3010 : 3;
            return new TuneUpResult(id, TuneUpTasks.Succeeded(id, exit), exit, TimeSpan.FromSeconds(2));
        }
    }
}
