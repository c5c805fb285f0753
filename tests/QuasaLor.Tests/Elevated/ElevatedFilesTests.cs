using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Startup;
using QuasaLor.Platform.Cleaning;
using QuasaLor.Platform.Elevation;
using QuasaLor.Platform.Files;
using QuasaLor.Platform.Startup;
using QuasaLor.Platform.TuneUp;

namespace QuasaLor.Tests;

public sealed class ElevatedFilesTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("quasalor-elevated-").FullName;

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    [Fact]
    public void RequestAndResultComeBackAsWritten()
    {
        var requestPath = Path.Combine(_folder, "request.json");
        var item = StartupRound.Item(StartupSource.RegistryMachine, "Vendor | Updater");
        ElevatedFiles.WriteRequest(requestPath, new ElevatedRequest(
            [new ElevatedTask("windows-temp"), new ElevatedTask("startup-off", [item])]));

        var request = ElevatedFiles.ReadRequest(requestPath);

        Assert.Equal(["windows-temp", "startup-off"], request.Tasks.Select(task => task.Action));
        Assert.Null(request.Tasks[0].Items);
        Assert.Equal("RegistryMachine|Vendor | Updater", Assert.Single(request.Tasks[1].Items!));

        var resultPath = ElevatedFiles.ResultPath(requestPath);
        var failure = new RemovalFailure(@"C:\Windows\Temp\held.log", "in use", RemovalFailureKind.HeldOpen, Partial: true);
        ElevatedFiles.WriteResult(resultPath, new ElevatedResult(
        [
            new ElevatedTaskResult("windows-temp", ElevatedTaskStatus.Partial, 123, [@"C:\Windows\Temp\x"], [failure], []),
            new ElevatedTaskResult("tune-Defrag", ElevatedTaskStatus.Failed, 0, [], [], [], ExitCode: 5, Milliseconds: 61234),
        ]));

        var result = ElevatedFiles.ReadResult(resultPath);

        Assert.Equal(ElevatedTaskStatus.Partial, result.Tasks[0].Status);
        Assert.Equal(123, result.Tasks[0].Bytes);
        Assert.Equal(failure, Assert.Single(result.Tasks[0].Failures));
        Assert.Equal((5, 61234L), (result.Tasks[1].ExitCode, result.Tasks[1].Milliseconds));
    }

    [Fact]
    public void UnknownActionsAndTuneUpsThatNeedNoAdministratorAreRefusedByName()
    {
        var gate = new PathGate(new SafetyContext(@"C:\Windows", [@"C:\Program Files"], @"C:\ProgramData",
            @"C:\Users", @"C:\Users\me", [], []));
        var cleaner = new Cleaner(new RehearsalBackend(), gate, new RecycleBinAdvisor());
        var round = new ElevatedRound(cleaner, gate, new NoServices(),
            tuneUp: new TuneUpRound(new DemoTuneUp(0), Path.Combine(_folder, "progress")));

        var result = round.Run(new ElevatedRequest([new ElevatedTask("format-disk"), new ElevatedTask("tune-Dns")]));

        Assert.All(result.Tasks, task => Assert.Equal(ElevatedTaskStatus.Refused, task.Status));
        Assert.Equal(["format-disk", "tune-Dns"], result.Tasks.SelectMany(task => task.Refused));
    }

    private sealed class NoServices : IServiceControl
    {
        public bool Stop(string service) => false;
        public void Start(string service) { }
    }
}
