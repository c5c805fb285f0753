/*
 * Checks DuplicateRules: the order in which copies of one file are kept, and how dependency
 * folders are recognized. KeepOrder puts copies outside the downloads folder ahead of those inside
 * it. It then ranks by the oldest creation time, falling back to modification time when creation
 * is unknown, then by path, with undated copies last. IsDependencyFolder takes a callback that
 * says whether a file exists.
 */
using QuasaLor.Core.Disk;

namespace QuasaLor.Tests;

public class DuplicateRulesTests
{
    private const string Downloads = @"C:\Users\ana\Downloads";

    /// <summary>
    /// Every copy gets the same two size values, so only path and dates decide the order.
    /// </summary>
    private static DuplicateFile File(string path, DateTime? created = null, DateTime? modified = null) =>
        new(path, 10, 10, created, modified);

    [Fact]
    public void TheCopyPutAwayIsKeptBeforeTheOlderDownload()
    {
        var download = File(Downloads + @"\report.pdf", new DateTime(2020, 1, 1));
        var filed = File(@"C:\Users\ana\Documents\report.pdf", new DateTime(2023, 1, 1));

        // The filed copy is newer yet comes first, so being outside Downloads outranks age.
        Assert.Equal([filed, download], DuplicateRules.KeepOrder([download, filed], Downloads));
    }

    [Fact]
    public void TheOldestIsKeptThenTheLastChangedThenByPath()
    {
        var old = File(@"C:\b\a.jpg", new DateTime(2019, 1, 1));
        var unknownCreation = File(@"C:\c\a.jpg", null, new DateTime(2020, 1, 1));
        var tieUpper = File(@"C:\D\a.jpg", new DateTime(2021, 1, 1));
        var tieLower = File(@"C:\e\a.jpg", new DateTime(2021, 1, 1));
        var undated = File(@"C:\a\a.jpg");
        // A sibling whose name only starts like Downloads is not in it.
        var beside = File(Downloads + @"2\a.jpg", new DateTime(2018, 1, 1));

        Assert.Equal([beside, old, unknownCreation, tieUpper, tieLower, undated],
            DuplicateRules.KeepOrder([undated, tieLower, tieUpper, unknownCreation, old, beside], Downloads));
    }

    [Theory]
    [InlineData(@"C:\code\app\node_modules", true)]
    [InlineData(@"C:\code\app\Node_Modules\", true)]
    [InlineData(@"C:\Python312\Lib\site-packages", true)]
    [InlineData(@"C:\code\app\env", true)]
    [InlineData(@"C:\code\php\vendor", true)]
    [InlineData(@"C:\code\rust\target", true)]
    [InlineData(@"C:\Music\vendor", false)]
    [InlineData(@"C:\Videos\target", false)]
    [InlineData(@"C:\code\app\src", false)]
    public void DependencyFoldersAreKnownByNameOrByTheProjectBesideThem(string folder, bool dependency)
    {
        // Only these three project files exist. env, vendor and target count as dependency folders
        // only with their matching project file present; node_modules and site-packages count by
        // name alone, in any case and with a trailing separator.
        string[] files = [@"C:\code\app\env\pyvenv.cfg", @"C:\code\php\composer.json", @"C:\code\rust\Cargo.toml"];
        Assert.Equal(dependency, DuplicateRules.IsDependencyFolder(folder,
            path => files.Contains(path, StringComparer.OrdinalIgnoreCase)));
    }
}
