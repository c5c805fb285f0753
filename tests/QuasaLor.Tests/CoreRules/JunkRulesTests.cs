/*
 * Checks the junk rule set. Rule ids are unique, and the system-items rule is kept apart from the
 * defaults with no sources and is not selected by default. Every owner-process set and extension
 * set must match names in any case.
 */
using QuasaLor.Core.Cleaning;

namespace QuasaLor.Tests;

public class JunkRulesTests
{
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
            // The upper-case lookup succeeds only if the set compares without regard to case or
            // already holds the upper-case form.
            foreach (var name in names)
                Assert.True(names.Contains(name.ToUpperInvariant()), name);
        }
    }
}
