/*
 * Checks how startup changes are split between the app and its elevated helper. Items that need an
 * administrator go through a helper round that writes and reads request and result files, and the
 * user's own items are written directly. A declined prompt counts as cancelled, and what the
 * helper refuses is reported as refused, not as removed.
 */
using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Startup;
using QuasaLor.Platform.Elevation;
using QuasaLor.Platform.Startup;

namespace QuasaLor.Tests;

public sealed class StartupControllerTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temporary folder, deleted by Dispose. Its Startup subfolder
    /// is what StartupHives is given as the machine folder.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("quasalor-startup-").FullName;

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    /// <summary>
    /// CreateDirectory returns the folder whether or not it already exists, so every read of this
    /// property gives the same path.
    /// </summary>
    private string MachineFolder => Directory.CreateDirectory(Path.Combine(_folder, "Startup")).FullName;

    /// <summary>
    /// A machine-wide startup shortcut that needs an administrator, so the controller hands it to
    /// the helper.
    /// </summary>
    private static StartupItem Machine => StartupInventory.Item(StartupSource.FolderMachine, "Sync.lnk",
        "Sync", @"C:\Sync\sync.exe", isOn: true, needsAdmin: true);

    /// <summary>
    /// A per-user registry entry that needs no administrator, so the controller writes it through
    /// its own writer.
    /// </summary>
    private static StartupItem Mine => StartupInventory.Item(StartupSource.RegistryUser, "Spotify",
        "Spotify", @"C:\Spotify\spotify.exe", isOn: true, needsAdmin: false);

    /// <summary>
    /// The helper's side as its program joins it: the request file read back, the round over this
    /// machine's startup folder, the result file read by the app. Startup actions reach neither the
    /// cleaner nor the path gate here.
    /// </summary>
    private Func<ElevatedRequest, CancellationToken, Task<ElevatedResult?>> Helper(IStartupWriter writer) => (request, _) =>
    {
        // A fixed request file name. The round writes its result beside it, at ResultPath.
        var path = Path.Combine(_folder, "elevated-1.json");
        ElevatedFiles.WriteRequest(path, request);
        // Both folders given to StartupHives are the test's machine folder, so the round sees
        // Sync.lnk only when a test has written it there.
        var round = new ElevatedRound(null!, null!, new SystemServices(),
            new StartupRound(new StartupHives(null!, null!, MachineFolder, MachineFolder), new ScheduledTasks(), writer));
        ElevatedFiles.WriteResult(ElevatedFiles.ResultPath(path), round.Run(ElevatedFiles.ReadRequest(path)));
        // The result handed back is the one read from the file, so the controller sees what
        // survives the round trip through the file.
        return Task.FromResult<ElevatedResult?>(ElevatedFiles.ReadResult(ElevatedFiles.ResultPath(path)));
    };

    [Fact]
    public async Task AMachineWideItemIsTurnedOffThroughTheHelpersRequestFile()
    {
        // An empty file is enough to put the shortcut into the machine folder that the helper's
        // round looks in.
        File.WriteAllText(Path.Combine(MachineFolder, "Sync.lnk"), "");
        var mine = new RehearsalStartupWriter();
        var helper = new RehearsalStartupWriter();
        // mine is the controller's direct writer and helper is the writer inside the helper round;
        // Machine should reach only the second.
        var controller = new StartupController(null!, new ScheduledTasks(), mine, Helper(helper));

        var outcome = await controller.SetAsync(Machine, false);

        Assert.Equal(StartupChangeOutcome.Done, outcome);
        Assert.Empty(mine.Asked);
        // Each RehearsalStartupWriter records what it was asked as text: the action, the source
        // and the name.
        Assert.Equal(["off FolderMachine Sync.lnk"], helper.Asked);
    }

    [Fact]
    public async Task ADeclinedPromptCancelsAndTheUsersOwnItemsNeverAsk()
    {
        // Counts the prompts. A null result from the helper is what the controller takes as a
        // declined prompt.
        var asks = 0;
        var writer = new RehearsalStartupWriter();
        var controller = new StartupController(null!, new ScheduledTasks(), writer, (_, _) =>
        {
            asks++;
            return Task.FromResult<ElevatedResult?>(null);
        });

        // Mine is turned off directly. Machine's one prompt is declined, so Machine is left out of
        // off and cancelled is true.
        var (off, cancelled) = await controller.TurnOffAsync([Mine, Machine]);

        Assert.Equal([Mine.Id], off.Select(item => item.Id));
        Assert.True(cancelled);
        Assert.Equal(1, asks);
        Assert.Equal(["off RegistryUser Spotify"], writer.Asked);
        // A later change to Machine goes to the same declining helper again, which gives
        // Cancelled.
        Assert.Equal(StartupChangeOutcome.Cancelled, await controller.SetAsync(Machine, true));
    }

    [Fact]
    public async Task WhatTheHelperRefusesIsNotReportedRemoved()
    {
        // The shortcut is no longer in the machine's startup folder, so the helper refuses it.
        var helper = new RehearsalStartupWriter();
        var controller = new StartupController(null!, new ScheduledTasks(), new RehearsalStartupWriter(), Helper(helper));

        // Items the helper refuses are left out of removed, and a refusal does not count as a
        // cancellation.
        var (removed, cancelled) = await controller.RemoveAsync([Machine], RemovalMode.Delete, null!);

        Assert.Empty(removed);
        Assert.False(cancelled);
        Assert.Equal(StartupChangeOutcome.Refused, await controller.SetAsync(Machine, false));
        // The helper's writer was never asked, so the refusal happens before any write.
        Assert.Empty(helper.Asked);
    }
}
