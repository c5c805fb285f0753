using QuasaLor.App;

namespace QuasaLor.Tests;

public class LaunchOptionsTests
{
    [Fact]
    public void TheCommandLineSetsEveryOptionItNames()
    {
        var options = LaunchOptions.Parse([
            "--theme=light", "--accent=orange", "--language=pt-BR", "--pseudo", "--settings-log=C:\\trace.txt",
            "--catalog=meters", "--foundation", "--licence=trial:3", "--wake", "--onboarding=4", "--no-onboarding",
            "--background", "--popover",
        ]);

        Assert.Equal(new LaunchOptions("light", "orange", "pt-BR", true, "C:\\trace.txt", true, "meters", true,
            "trial:3", true, 4, true, true, true, null), options);
    }

    [Fact]
    public void AnActivationLinkHandsOverItsKeyInTheFormTheScreensTake()
    {
        var options = LaunchOptions.Parse(["quasalor://activate?key=cy-abcde-fghjk-lmnpq-rstuv"]);

        Assert.Equal(new LaunchOptions(ActivationKey: "CY-ABCDE-FGHJK-LMNPQ-RSTUV"), options);
    }

    [Theory]
    // An empty value counts as not given; an --onboarding step that is not a number is passed over.
    [InlineData(new[] { "--catalog=", "--language=", "--settings-log=" }, true, null, null)]
    [InlineData(new[] { "--onboarding=two", "--theme" }, false, null, null)]
    // Words the app does not know, and a link to another host, change nothing.
    [InlineData(new[] { "QuasaLor.exe", "-wake", "quasalor://buy?key=CY-ABCDE-FGHJK-LMNPQ-RSTUV" }, false, null, null)]
    public void WordsOutsideTheOptionsChangeNothing(string[] args, bool catalog, string? group, int? step)
    {
        var options = LaunchOptions.Parse(args);

        Assert.Equal(new LaunchOptions(Catalog: catalog, CatalogGroup: group, OnboardingFrom: step), options);
    }
}
