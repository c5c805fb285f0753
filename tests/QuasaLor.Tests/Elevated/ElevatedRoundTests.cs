/*
 * Checks that ElevatedRound refuses a task name it does not know and reports that name back. The
 * round is built from a cleaner with a rehearsal backend, a path gate over a minimal machine
 * context, a service control that stops nothing, and a demo tune-up that writes progress into a
 * temporary folder.
 */
using QuasaLor.Core.Cleaning;
using QuasaLor.Platform.Cleaning;
using QuasaLor.Platform.Elevation;
using QuasaLor.Platform.Files;
using QuasaLor.Platform.TuneUp;

namespace QuasaLor.Tests;

public sealed class ElevatedRoundTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("quasalor-elevated-").FullName;

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    [Fact]
    public void UnknownActionsAreRefusedByName()
    {
        var gate = new PathGate(new SafetyContext(@"C:\Windows", [@"C:\Program Files"], @"C:\ProgramData",
            @"C:\Users", @"C:\Users\me", [], []));
        var cleaner = new Cleaner(new RehearsalBackend(), gate, new RecycleBinAdvisor());
        var round = new ElevatedRound(cleaner, gate, new NoServices(),
            tuneUp: new TuneUpRound(new DemoTuneUp(0), Path.Combine(_folder, "progress")));

        var result = round.Run(new ElevatedRequest([new ElevatedTask("format-disk")]));

        Assert.Equal(ElevatedTaskStatus.Refused, Assert.Single(result.Tasks).Status);
        // The single task's Refused list holds exactly the unknown name.
        Assert.Equal(["format-disk"], result.Tasks.SelectMany(task => task.Refused));
    }

    private sealed class NoServices : IServiceControl
    {
        /// <summary>
        /// Stop reports failure for every service, and Start does nothing.
        /// </summary>
        public bool Stop(string service) => false;
        public void Start(string service) { }
    }
}
