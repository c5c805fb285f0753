/*
 * Checks the exit codes of the elevated helper's entry point. It returns 2 for bad arguments and 3
 * when a result file or a progress folder already exists. It returns 4 when the request is
 * missing, unreadable or null. Requests are written through ElevatedFiles, which also derives the
 * result and progress paths from the request path. Each test works in its own temporary folder.
 */
using QuasaLor.Elevated;
using QuasaLor.Platform.Elevation;

namespace QuasaLor.Tests;

public sealed class HelperProgramTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("quasalor-helper-").FullName;
    private string Request => Path.Combine(_folder, "elevated-request.json");

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    [Theory]
    [InlineData("--request")]
    [InlineData("--requests x.json")]
    public void ArgumentsOtherThanRequestAndPathExitWithTwo(string args) =>
        Assert.Equal(2, Program.Run(args.Split(' ', StringSplitOptions.RemoveEmptyEntries)));

    [Fact]
    public void AResultAlreadyThereExitsWithThreeAndIsLeftAlone()
    {
        ElevatedFiles.WriteRequest(Request, new ElevatedRequest([new ElevatedTask("windows-temp")]));
        File.WriteAllText(ElevatedFiles.ResultPath(Request), "earlier");

        Assert.Equal(3, Program.Run(["--request", Request]));
        // The earlier text is read back to show that the helper left the existing result file as
        // it was.
        Assert.Equal("earlier", File.ReadAllText(ElevatedFiles.ResultPath(Request)));
    }

    [Fact]
    public void AProgressFolderInTheWayExitsWithThree()
    {
        ElevatedFiles.WriteRequest(Request, new ElevatedRequest([new ElevatedTask("windows-temp")]));
        // A folder at the progress path blocks the helper just as an existing result file does.
        Directory.CreateDirectory(ElevatedFiles.ProgressPath(Request));

        Assert.Equal(3, Program.Run(["--request", Request]));
    }

    [Theory]
    [InlineData(null)]
    [InlineData("not json at all")]
    [InlineData("null")]
    public void AMissingUnreadableOrNullRequestExitsWithFourAndWritesNoResult(string? text)
    {
        // With null no file is written, so the request does not exist.
        if (text is not null) File.WriteAllText(Request, text);

        Assert.Equal(4, Program.Run(["--request", Request]));
        // No result file is written in any of the three cases.
        Assert.False(File.Exists(ElevatedFiles.ResultPath(Request)));
    }
}
