/*
 * Checks AppSettings persistence. A settings object with fields set away from their defaults must
 * load back equal. A file with unknown values, truncated JSON or a non-object root must load with
 * defaults for what cannot be read. Each test gets its own temporary folder, deleted in Dispose.
 * The settings file sits in a QuasaLor subfolder that the first test never creates itself, so Save
 * has to create it.
 */
using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Licensing;
using QuasaLor.Core.Localization;
using QuasaLor.Core.Schedule;
using QuasaLor.Core.Settings;

namespace QuasaLor.Tests;

public sealed class SettingsTests : IDisposable
{
    /// <summary>
    /// CreateTempSubdirectory gives a fresh, uniquely named folder, and xUnit builds a new instance
    /// of the class for each test.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("quasalor-settings-").FullName;
    private string SettingsFile => Path.Combine(_folder, "QuasaLor", "settings.json");

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    [Fact]
    public void EverySettingSurvivesASaveAndLoad()
    {
        var ranAt = new DateTimeOffset(2025, 6, 8, 16, 0, 0, TimeSpan.Zero);
        var saved = new AppSettings
        {
            Language = AppLanguageChoice.English,
            Appearance = AppearanceChoice.Light,
            Accent = AccentChoice.Blue,
            Removal = RemovalMode.Delete,
            PanelSounds = false,
            ShowInTray = false,
            OnboardingDone = true,
            OnboardingStep = 5,
            EndOfTrialShown = true,
            UpdatesEndedTold = ranAt.AddDays(-30),
            UpdateReadyTold = "1.4.2",
            PriceCurrency = PriceCurrency.Brl,
            ScanSchedule = new ScanSchedule(new ScanRule(ScanFrequency.Monthly(15), ScanPeriod.Evening), ranAt.AddDays(-3), ranAt),
            ScanMinimumBytes = 250_000_000,
            NotifyOutdated = true,
            OutdatedLastRun = ranAt,
            UpdatesChecked = ranAt.UtcDateTime,
            DuplicateFolders = [@"D:\Photos", @"C:\Users\ana\Pictures"],
            DuplicatesIncludeDependencies = true,
        };
        // The two dictionaries are filled as well, so their entries are part of the round trip.
        saved.IgnoredUpdates["Mozilla.Firefox"] = "127.0";
        saved.TuneUpLastRuns["Dns"] = ranAt.UtcDateTime;

        saved.Save(SettingsFile);
        var loaded = AppSettings.Load(SettingsFile);

        // strict makes Equivalent also fail on members found on only one side. ScanSchedule is
        // compared with Equal too, so its own equality is checked as well.
        Assert.Equivalent(saved, loaded, strict: true);
        Assert.Equal(saved.ScanSchedule, loaded.ScanSchedule);
    }

    /// <summary>
    /// The first file has a valid System appearance and step 3, but its unknown removal name and
    /// numeric accent fall back to Recycle and Orange. The two damaged files give the defaults
    /// throughout, Dark and step 1.
    /// </summary>
    [Theory]
    [InlineData("{\"removal\":\"Trash\",\"accent\":\"42\",\"appearance\":\"System\",\"onboardingStep\":3}", AppearanceChoice.System, 3)]
    [InlineData("{\"removal\":", AppearanceChoice.Dark, 1)]
    [InlineData("[1,2]", AppearanceChoice.Dark, 1)]
    public void UnknownNamesAndDamagedFilesKeepTheDefaults(string json, AppearanceChoice appearance, int step)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile)!);
        File.WriteAllText(SettingsFile, json);

        var loaded = AppSettings.Load(SettingsFile);

        Assert.Equal((RemovalMode.Recycle, AccentChoice.Orange, appearance, step), (loaded.Removal, loaded.Accent, loaded.Appearance, loaded.OnboardingStep));
        // No file here holds a schedule, so each loads ScanSchedule.Default.
        Assert.Equal(ScanSchedule.Default, loaded.ScanSchedule);
    }
}
