using QuasaLor.Core.Apps;
using QuasaLor.Core.Settings;

namespace QuasaLor.Tests;

public sealed class UpdatesAndAppsScreenTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("quasalor-screens-").FullName;

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    [Fact]
    public void AnIgnoredVersionStaysHiddenAfterARestartAndANewerOneShowsAgain()
    {
        var firefox = new AppUpdate("Mozilla.Firefox", "Firefox", "126.0", "127.0", UpdateSource.Winget);
        var vlc = new AppUpdate("VideoLAN.VLC", "VLC", "3.0.20", "3.0.21", UpdateSource.Winget);
        var settings = new AppSettings();
        // What the screen's Ignore stores: the version offered, under the package id.
        settings.IgnoredUpdates[firefox.PackageId] = firefox.NewVersion;
        settings.Save(Path.Combine(_folder, "settings.json"));
        var ignored = AppSettings.Load(Path.Combine(_folder, "settings.json")).IgnoredUpdates;

        // Every update found is either in the list or counted under the ignored bar, never both.
        AppUpdate[] found = [firefox, vlc];
        Assert.Equal([vlc], UpdateList.Visible(found, ignored));
        Assert.Equal(1, found.Count(update => UpdateList.IsIgnored(update, ignored)));

        AppUpdate[] later = [firefox with { CurrentVersion = "127.0", NewVersion = "128.0" }, vlc];
        Assert.Equal(later, UpdateList.Visible(later, ignored));
        Assert.Equal(0, later.Count(update => UpdateList.IsIgnored(update, ignored)));
    }

    private static readonly InstalledApp[] Apps =
    [
        new("a", "Zoom", AppKind.Program, "Zoom Video", Size: 300, LastUsed: new DateTime(2025, 1, 3)),
        new("b", "audacity", AppKind.Msi, "Muse Group", Size: 300),
        new("c", "Calculator", AppKind.Store, null, Size: 20, LastUsed: new DateTime(2025, 3, 1)),
        new("d", "MuseScore", AppKind.Program, "Muse Group", Size: 900),
    ];

    [Theory]
    [InlineData("", AppSort.Size, "MuseScore audacity Zoom Calculator")]
    [InlineData("", AppSort.Name, "audacity Calculator MuseScore Zoom")]
    [InlineData("", AppSort.LastUsed, "Calculator Zoom audacity MuseScore")]
    [InlineData(" muse ", AppSort.Size, "MuseScore audacity")]
    [InlineData("video", AppSort.Name, "Zoom")]
    public void TheAppsListIsSearchedByNameOrPublisherThenSortedAsThePickerAsks(string search, AppSort sort, string names) =>
        Assert.Equal(names, string.Join(' ', AppOrder.Sorted(AppOrder.Matching(Apps, search), sort).Select(app => app.Name)));
}
