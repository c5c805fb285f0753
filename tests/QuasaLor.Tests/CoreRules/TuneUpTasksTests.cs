/*
 * Checks how TuneUpTasks reads lines of the helper's progress file and judges each tool's exit
 * code.
 */
using QuasaLor.Core.TuneUp;

namespace QuasaLor.Tests;

public class TuneUpTasksTests
{
    /// <summary>
    /// Blank lines, unknown task names, wrong field counts, an unknown status word, a non-numeric
    /// number and a negative last field all parse to null.
    /// </summary>
    [Theory]
    [InlineData("")]
    [InlineData("tune-start 3")]
    [InlineData("tune-start Dns ok")]
    [InlineData("tune-done Dns ok")]
    [InlineData("tune-done Dns maybe 0 10")]
    [InlineData("tune-done Dns ok zero 10")]
    [InlineData("tune-done Dns ok 0 -10")]
    public void AnythingElseInTheProgressFileIsNoise(string line) =>
        Assert.Null(TuneUpTasks.ParseLine(line));

    /// <summary>
    /// The same exit code can succeed for one tool and fail for another, so success is judged per
    /// task id.
    /// </summary>
    [Theory]
    [InlineData(TuneUpTaskId.Dns, 0, true)]
    [InlineData(TuneUpTaskId.Defrag, 3010, false)]
    [InlineData(TuneUpTaskId.Components, 3010, true)]
    [InlineData(TuneUpTaskId.Components, 87, false)]
    [InlineData(TuneUpTaskId.CheckDisk, 2, true)]
    [InlineData(TuneUpTaskId.CheckDisk, 3, false)]
    public void SuccessFollowsEachToolsExitCodes(TuneUpTaskId id, int exit, bool succeeded) =>
        Assert.Equal(succeeded, TuneUpTasks.Succeeded(id, exit));
}
