using QuasaLor.Core.Licensing;

namespace QuasaLor.App;

/// <summary>
/// What the command line asks of this start: developer views and forced looks for trying the
/// screens, and the runs the upkeep worker and the tray ask for (--wake, --background, --popover).
/// A <c>quasalor:</c> activation link anywhere on the line hands its key to the licence screens.
/// </summary>
public sealed record LaunchOptions(
    string? Theme = null,
    string? Accent = null,
    string? Language = null,
    bool Pseudo = false,
    string? SettingsLog = null,
    bool Catalog = false,
    string? CatalogGroup = null,
    bool Foundation = false,
    string? Licence = null,
    bool Wake = false,
    int? OnboardingFrom = null,
    bool NoOnboarding = false,
    bool Background = false,
    bool Popover = false,
    string? ActivationKey = null) {

    /// <summary>
    /// Reads <c>--name</c> and <c>--name=value</c> words; unknown words are passed over, and an
    /// empty value counts as not given.
    /// </summary>
    public static LaunchOptions Parse(IEnumerable<string> args) {
        var options = new LaunchOptions();
        foreach (var arg in args) {
            var at = arg.IndexOf('=');
            var (name, value) = at < 0 ? (arg, null) : (arg[..at], at + 1 < arg.Length ? arg[(at + 1)..] : null);
            options = name switch {
                "--theme" => options with { Theme = value },
                "--accent" => options with { Accent = value },
                "--language" => options with { Language = value },
                "--pseudo" => options with { Pseudo = true },
                "--settings-log" => options with { SettingsLog = value },
                "--catalog" => options with { Catalog = true, CatalogGroup = value },
                "--foundation" => options with { Foundation = true },
                "--licence" => options with { Licence = value },
                "--wake" => options with { Wake = true },
                "--onboarding" when int.TryParse(value, out var step) => options with { OnboardingFrom = step },
                "--no-onboarding" => options with { NoOnboarding = true },
                "--background" => options with { Background = true },
                "--popover" => options with { Popover = true },
                _ when ActivationLink.IsLink(arg) => options with { ActivationKey = ActivationLink.Key(arg) },
                _ => options,
            };
        }
        return options;
    }
}
