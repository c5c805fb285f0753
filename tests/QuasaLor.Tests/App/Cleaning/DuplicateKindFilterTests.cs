using QuasaLor.App.Channels;
using QuasaLor.Core.Disk;
using QuasaLor.Core.Localization;

namespace QuasaLor.Tests;

public class DuplicateKindFilterTests
{
    public DuplicateKindFilterTests() => L10n.Language = "en";

    [Theory]
    [InlineData("beach.jpg", DuplicateKind.Photo, "Photos")]
    [InlineData("clip.mp4", DuplicateKind.Video, "Videos")]
    [InlineData("report.pdf", DuplicateKind.Document, "Documents")]
    [InlineData("setup.msi", DuplicateKind.Installer, "Installers")]
    [InlineData("ubuntu.iso", DuplicateKind.Installer, "Installers")]
    [InlineData("song.mp3", DuplicateKind.Other, "Other")]
    public void EveryKindAGroupCarriesIsOfferedByTheFilterUnderItsOwnTitle(string name, DuplicateKind kind, string title)
    {
        var group = new DuplicateGroup("g", 10,
            [new DuplicateFile(@"C:\Users\a\Downloads\" + name, 10, 10), new DuplicateFile(@"C:\Users\a\Desktop\" + name, 10, 10)]);

        Assert.Equal(kind, group.Kind);
        Assert.Equal(title, DuplicateKindTitles.Title(group.Kind));
    }
}
