using QuasaLor.Core.TuneUp;

namespace QuasaLor.Tests;

public class TuneUpTasksTests
{
    [Fact]
    public void TheHelpersLinesReadBackAsTheTaskAndItsResult()
    {
        var result = new TuneUpResult(TuneUpTaskId.Components, true, 3010, TimeSpan.FromMilliseconds(61234));

        Assert.Equal((TuneUpTaskId.Components, (TuneUpResult?)null),
            TuneUpTasks.ParseLine(TuneUpTasks.StartLine(TuneUpTaskId.Components)));
        Assert.Equal((TuneUpTaskId.Components, result), TuneUpTasks.ParseLine(TuneUpTasks.DoneLine(result)));
    }

    [Theory]
    [InlineData(TuneUpTaskId.Dns, false, -1)]
    [InlineData(TuneUpTaskId.CheckDisk, true, 2)]
    [InlineData(TuneUpTaskId.Search, false, 5)]
    public void EveryTaskReadsBackWhateverItsExit(TuneUpTaskId id, bool succeeded, int exit)
    {
        var result = new TuneUpResult(id, succeeded, exit, TimeSpan.Zero);
        Assert.Equal((id, result), TuneUpTasks.ParseLine(TuneUpTasks.DoneLine(result)));
    }

    [Theory]
    [InlineData("")]
    [InlineData(@"C:\Windows\Temp\tune-start Dns")]
    [InlineData("tune-start 3")]
    [InlineData("tune-start RecycleBin")]
    [InlineData("tune-start dns")]
    [InlineData("tune-start Dns ok")]
    [InlineData("tune-done Dns ok")]
    [InlineData("tune-done Dns maybe 0 10")]
    [InlineData("tune-done Dns ok zero 10")]
    [InlineData("tune-done Dns ok 0 -10")]
    public void AnythingElseInTheProgressFileIsNoise(string line) =>
        Assert.Null(TuneUpTasks.ParseLine(line));

    [Theory]
    [InlineData(TuneUpTaskId.Dns, 0, true)]
    [InlineData(TuneUpTaskId.Dns, 1, false)]
    [InlineData(TuneUpTaskId.Components, 3010, true)]
    [InlineData(TuneUpTaskId.Components, 87, false)]
    [InlineData(TuneUpTaskId.CheckDisk, 1, true)]
    [InlineData(TuneUpTaskId.CheckDisk, 2, true)]
    [InlineData(TuneUpTaskId.CheckDisk, 3, false)]
    [InlineData(TuneUpTaskId.Defrag, 3010, false)]
    [InlineData(TuneUpTaskId.CheckDisk, -1, false)]
    public void SuccessFollowsEachToolsExitCodes(TuneUpTaskId id, int exit, bool succeeded) =>
        Assert.Equal(succeeded, TuneUpTasks.Succeeded(id, exit));

    [Fact]
    public void TheHelperFindsEveryTaskByItsActionAndNothingElse()
    {
        foreach (var id in Enum.GetValues<TuneUpTaskId>())
            Assert.Equal(id, TuneUpTasks.OfAction(TuneUpTasks.Of(id).HelperAction)?.Id);
        Assert.Null(TuneUpTasks.OfAction("windows-temp"));
        Assert.Null(TuneUpTasks.OfAction("tune-"));
    }
}
