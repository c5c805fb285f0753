using QuasaLor.Core.Cleaning;

namespace QuasaLor.Tests;

public class JunkRulesTests
{
    private const string Profile = @"C:\Users\ana";

    private static readonly SafetyContext Context = new(
        @"C:\Windows",
        [@"C:\Program Files", @"C:\Program Files (x86)"],
        @"C:\ProgramData",
        @"C:\Users",
        Profile,
        [Profile + @"\Downloads", Profile + @"\Documents", Profile + @"\Desktop", Profile + @"\AppData\Local\Temp"],
        [Profile + @"\AppData\Local\QuasaLor", Profile + @"\AppData\Roaming\QuasaLor"]);

    private static string Root(KnownRoot root) => root switch
    {
        KnownRoot.Temp => Profile + @"\AppData\Local\Temp",
        KnownRoot.UserProfile => Profile,
        KnownRoot.LocalAppData => Profile + @"\AppData\Local",
        KnownRoot.RoamingAppData => Profile + @"\AppData\Roaming",
        KnownRoot.LocalLowAppData => Profile + @"\AppData\LocalLow",
        _ => Profile + @"\Downloads",
    };

    private static string At(FolderRef folder) =>
        folder.Relative.Length == 0 ? Root(folder.Root) : Root(folder.Root) + "\\" + folder.Relative;

    /// <summary>What the scanner would offer from a source: a child, the folder itself or a profile's cache.</summary>
    private static IEnumerable<string> Candidates(JunkSource source) => source switch
    {
        JunkSource.Contents contents => [At(contents.Folder) + @"\leftover"],
        JunkSource.WholeFolder whole => [At(whole.Folder)],
        JunkSource.AppFolder app => [At(app.Folder)],
        JunkSource.Files files => files.Extensions.Select(extension => At(files.Folder) + @"\cache." + extension),
        JunkSource.PerProfile profiles => profiles.Inside.Select(inside => At(profiles.Parent) + @"\Default\" + inside),
        _ => throw new InvalidOperationException(source.ToString()),
    };

    [Fact]
    public void TheScanListsEveryRuleOnceWithTheSystemItemsApart()
    {
        var ids = JunkRules.Defaults().Select(rule => rule.Id).ToList();
        var system = JunkRules.SystemItems();

        Assert.Contains("ai-tools", ids);
        Assert.Equal(ids.Count, ids.Distinct().Count());
        Assert.Equal("system-items", system.Id);
        Assert.DoesNotContain(system.Id, ids);
        // The helper clears these folders; the user scan has nothing to walk for them.
        Assert.Empty(system.Sources);
        Assert.False(system.SelectedByDefault);
    }

    [Fact]
    public void EveryCandidateARuleOffersPassesTheSafetyGuard()
    {
        var volumes = (string _) => new VolumeFacts(@"C:\", false, false, false);
        foreach (var rule in JunkRules.Defaults())
        {
            Assert.NotEmpty(rule.Sources);
            foreach (var candidate in rule.Sources.SelectMany(Candidates))
                SafetyGuard.Check(candidate, candidate, Context, volumes);
        }
    }

    [Fact]
    public void OwnersAndExtensionsMatchWhateverCaseWindowsReports()
    {
        foreach (var source in JunkRules.Defaults().SelectMany(rule => rule.Sources))
        {
            var names = source switch
            {
                JunkSource.AppFolder app => app.OwnerProcesses,
                JunkSource.PerProfile profiles => profiles.OwnerProcesses ?? new HashSet<string>(),
                JunkSource.Files files => files.Extensions,
                _ => new HashSet<string>(),
            };
            foreach (var name in names)
                Assert.True(names.Contains(name.ToUpperInvariant()), name);
        }
    }
}
