using System.Text.Json;
using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Startup;
using QuasaLor.Platform.Elevation;
using QuasaLor.Platform.Startup;

namespace QuasaLor.Tests;

public class StartupControllerTests
{
    private static StartupItem Machine => StartupInventory.Item(StartupSource.RegistryMachine, "Vendor Updater",
        "Vendor Updater", @"C:\Vendor\updater.exe", isOn: true, needsAdmin: true);

    private static StartupItem Mine => StartupInventory.Item(StartupSource.RegistryUser, "Spotify",
        "Spotify", @"C:\Spotify\spotify.exe", isOn: true, needsAdmin: false);

    [Fact]
    public async Task AMachineWideItemIsTurnedOffThroughTheHelpersRequestFile()
    {
        ElevatedRequest? asked = null;
        var writer = new RehearsalStartupWriter();
        var controller = new StartupController(null!, new ScheduledTasks(), writer, (request, _) =>
        {
            asked = request;
            return Task.FromResult<ElevatedResult?>(new ElevatedResult([new ElevatedTaskResult(
                "startup-off", ElevatedTaskStatus.Done, 0, ["RegistryMachine|Vendor Updater"], [], [])]));
        });

        var outcome = await controller.SetAsync(Machine, false);

        Assert.Equal(StartupChangeOutcome.Done, outcome);
        Assert.Empty(writer.Asked);
        var file = Path.GetTempFileName();
        try
        {
            ElevatedFiles.WriteRequest(file, asked!);
            using var json = JsonDocument.Parse(File.ReadAllText(file));
            var task = Assert.Single(json.RootElement.GetProperty("Tasks").EnumerateArray());
            Assert.Equal("startup-off", task.GetProperty("Action").GetString());
            var item = Assert.Single(task.GetProperty("Items").EnumerateArray()).GetString()!;
            // Read back the way the helper's round splits it: the source before the first bar.
            Assert.True(Enum.TryParse<StartupSource>(item[..item.IndexOf('|')], out var source));
            Assert.Equal((StartupSource.RegistryMachine, "Vendor Updater"), (source, item[(item.IndexOf('|') + 1)..]));
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public async Task ADeclinedPromptCancelsAndTheUsersOwnItemsNeverAsk()
    {
        var asks = 0;
        var writer = new RehearsalStartupWriter();
        var controller = new StartupController(null!, new ScheduledTasks(), writer, (_, _) =>
        {
            asks++;
            return Task.FromResult<ElevatedResult?>(null);
        });

        var (off, cancelled) = await controller.TurnOffAsync([Mine, Machine]);

        Assert.Equal([Mine.Id], off.Select(item => item.Id));
        Assert.True(cancelled);
        Assert.Equal(1, asks);
        Assert.Equal(["off RegistryUser Spotify"], writer.Asked);
        Assert.Equal(StartupChangeOutcome.Cancelled, await controller.SetAsync(Machine, true));
    }

    [Fact]
    public async Task WhatTheHelperRefusesIsNotReportedRemoved()
    {
        var controller = new StartupController(null!, new ScheduledTasks(), new RehearsalStartupWriter(), (request, _) =>
            Task.FromResult<ElevatedResult?>(new ElevatedResult([new ElevatedTaskResult(
                request.Tasks[0].Action, ElevatedTaskStatus.Refused, 0, [], [], request.Tasks[0].Items!)])));

        var (removed, cancelled) = await controller.RemoveAsync([Machine], RemovalMode.Delete, null!);

        Assert.Empty(removed);
        Assert.False(cancelled);
    }
}
