/*
 * Checks the memory-hog list. Processes are summed per app name, this app and processes under the
 * Windows folder or with no path are left out, and the top is ranked largest first. A list already
 * shown keeps its order while the same apps remain.
 */
using QuasaLor.Core.Agent;

namespace QuasaLor.Tests;

public class MemoryHogsTests
{
    /// <summary>
    /// Passed in as the Windows folder. The dwm case, written in lower case, shows that the match
    /// ignores letter case.
    /// </summary>
    private const string Windows = @"C:\Windows";

    [Fact]
    public void TheTopAddsUpEachAppsProcessesAndRanksThemLargestFirst()
    {
        List<RunningApp> running =
        [
            new("chrome", 300, @"C:\Program Files\Google\chrome.exe"),
            new("Code", 500, @"C:\Users\me\AppData\Local\Programs\Code.exe"),
            new("chrome", 400, @"C:\Program Files\Google\chrome.exe"),
            new("slack", 100, @"C:\Users\me\AppData\Local\slack\slack.exe"),
        ];

        // chrome's two processes add up to 700, which puts it ahead of Code's 500. slack, at 100,
        // falls outside a top of 2.
        var top = MemoryHogs.Top(running, 2, "QuasaLor", Windows);

        Assert.Equal([("chrome", 700L), ("Code", 500L)], top.Select(app => (app.Name, app.Bytes)));
    }

    [Theory]
    [InlineData("quasalor", @"C:\Program Files\QuasaLor\QuasaLor.exe")]
    [InlineData("dwm", @"c:\windows\System32\dwm.exe")]
    [InlineData("csrss", null)]
    public void ThisAppAndWindowsOwnProcessesAreNeverHogs(string name, string? path)
    {
        // An app outside Windows whose folder starts like it still counts.
        List<RunningApp> running = [new(name, 9_000, path), new("tool", 10, @"C:\WindowsApps2\tool.exe")];

        // Only tool is left, even though it is by far the smallest entry.
        Assert.Equal(["tool"], MemoryHogs.Top(running, 6, "QuasaLor", Windows).Select(app => app.Name));
    }

    [Fact]
    public void TheSameAppsKeepTheirPlacesWithFreshSizesUntilTheSetChanges()
    {
        List<RunningApp> shown = [new("Code", 500), new("chrome", 400)];

        // The same two names arrive in a new order, so the shown order is kept and only the sizes
        // are refreshed.
        var reordered = MemoryHogs.Steady(shown, [new("chrome", 900), new("Code", 600)]);
        Assert.Equal([("Code", 600L), ("chrome", 900L)], reordered.Select(app => (app.Name, app.Bytes)));

        // Once slack enters the set, the fresh list is taken in the order it comes.
        var changed = MemoryHogs.Steady(shown, [new("slack", 900), new("Code", 600)]);
        Assert.Equal(["slack", "Code"], changed.Select(app => app.Name));
    }
}
