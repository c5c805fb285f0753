using QuasaLor.App.Channels;
using QuasaLor.Core.Licensing;
using QuasaLor.Core.Localization;
using Microsoft.UI.Xaml;
using Velopack;
using Velopack.Sources;
using System.IO;
using System.Runtime.InteropServices;

namespace QuasaLor.App.Shell;

/// Proposes itself. It knows every state the process
/// can be in - only it knows which one just happened.
internal sealed class AppUpdater
{
    /// The default feed while nothing points elsewhere.
    private const string BuiltInFeed = "https://updates.example/quasalor/windows";

    /// Points this process at another feed for testing.
    private const string FeedVariable = "QUASALOR_UPDATE_URL";

    /// The first check comes soon after start; the regular
    /// interval takes over from the first tick on.
    private readonly DispatcherTimer _timer = new() { Interval = UpdatePolicy.FirstCheck };

    /// <summary>
    /// _manager is built once from the first feed resolved. A later change to the variable or the
    /// directory does not switch sources within this process.
    /// </summary>
    private readonly AppServices services;
    private UpdateManager? _manager;
    /// <summary>
    /// This holds the downloaded release until a restart applies it. It is never cleared, so later
    /// checks offer it again instead of fetching.
    /// </summary>
    private UpdateInfo? _ready;

    public AppUpdater(AppServices services)
    {
        this.services = services;
        Stage = UpdateStage.Idle;
    }

    public UpdateStage Stage { get; private set; }
    public string? Version { get; private set; }
    public event Action? Changed;

    public bool IsWorking => Stage is UpdateStage.Checking or UpdateStage.Downloading;

    public string StatusText() => Stage switch
    {
        UpdateStage.NotInstalled => L10n.String("settings.about.checkForUpdates.off"),
        UpdateStage.Checking => L10n.String("windows.update.checking"),
        UpdateStage.Downloading => L10n.String("windows.update.downloading %@", Version ?? ""),
        UpdateStage.UpToDate => L10n.String("windows.update.upToDate"),
        UpdateStage.Ready => L10n.String("windows.update.ready %@", Version ?? ""),
        UpdateStage.Withheld => L10n.String(services.Licence.Status is LicenceStatus.Licensed
            ? "windows.update.ended %@"
            : "windows.update.trialOver %@", Version ?? ""),
        UpdateStage.Failed => L10n.String("windows.update.failed"),
        _ => L10n.String("windows.update.idle"),
    };

    public void Start()
    {
        _timer.Tick += async (_, _) =>
        {
            // The timer switches to the regular interval before awaiting. Otherwise a slow check
            // would leave it ticking at the short first delay.
            _timer.Interval = UpdatePolicy.CheckInterval;

            await CheckAsync();
        };
        _timer.Start();

        // An entitlement arriving frees an update that was held
        // back: it is asked for again at once.
        services.Licence.Changed += async () =>
        {
            // The check runs again only from Withheld and only when the new status allows it. A
            // licence change in any other stage starts no check.
            if (Stage == UpdateStage.Withheld
                && UpdatePolicy.MayTake(services.Licence.Status, DateTimeOffset.Now))
            {
                await CheckAsync();
            }
        };
    }

    public async Task CheckAsync()
    {
        // IsWorking covers Checking and Downloading. A timer tick, a licence change and a click
        // cannot run two checks at once.
        if (IsWorking) return;

        // One instant for both decisions: the terms sit on a date,
        // and that date is checked against what day it is.
        var now = DateTimeOffset.Now;
        var status = services.Licence.Status;

        // A download already finished is offered again without a
        // new check, as long as the terms still allow taking it.
        if (_ready is not null && UpdatePolicy.MayTake(status, now)) { Set(UpdateStage.Ready); return; }

        Set(UpdateStage.Checking);
        try
        {
            var feed = Feed();

            // A local directory is read as a feed of its own;
            // anything else is a web address.
            IUpdateSource source = Directory.Exists(feed)
                ? new SimpleFileSource(new DirectoryInfo(feed))
                : new SimpleWebSource(feed);
            _manager ??= new UpdateManager(source);

            // A copy not installed through Velopack, such as a development build, stops here,
            // before any network call.
            if (!_manager.IsInstalled) { Set(UpdateStage.NotInstalled); return; }

            var found = await _manager.CheckForUpdatesAsync();
            if (found is null) { Set(UpdateStage.UpToDate); return; }

            // Version is set before the terms decision, so the Withheld text and notice can name
            // the release being held back.
            Version = found.TargetFullRelease.Version.ToString();

            // The terms do not cover this version: it shows, nothing
            // is fetched, and the end of the terms is told once.
            if (!UpdatePolicy.MayTake(status, now))
            {
                Set(UpdateStage.Withheld);
                TellYearEnded(status, now);
                return;
            }

            Set(UpdateStage.Downloading);
            await _manager.DownloadUpdatesAsync(found);
            // _ready is set only after the download finishes. A failed download leaves it null and
            // the stage at Failed.
            _ready = found;
            Set(UpdateStage.Ready);

            TellReady();
        }
        catch (Exception e) when (e is not OutOfMemoryException)
        {
            // A check that fails says so instead of going around
            // again and again. OutOfMemoryException is not caught:
            // what caused it is not fixed by going around.
            Set(UpdateStage.Failed);
        }
    }

    /// Asked for by clicking, nothing more automatic than that:
    /// the installer runs as the process ends and then the app
    /// opens again.
    public void RestartToUpdate()
    {
        // Nothing happens until a download has completed in this process.
        if (_manager is null || _ready is null) return;

        // The terms are asked again at the point the person asks:
        // they may have ended since the download finished.
        if (!UpdatePolicy.MayTake(services.Licence.Status, DateTimeOffset.Now))
        {
            Set(UpdateStage.Withheld);
            return;
        }

        _manager.ApplyUpdatesAndRestart(_ready.TargetFullRelease);
    }

    /// The feed for this process's architecture; the environment
    /// variable wins when it is set.
    private static string Feed()
    {
        var overridden = Environment.GetEnvironmentVariable(FeedVariable);
        var feed = string.IsNullOrEmpty(overridden) ? BuiltInFeed : overridden;
        // This process's architecture, not the build machine's.
        var arch = RuntimeInformation.ProcessArchitecture == Architecture.Arm64
            ? "win-arm64"
            : "win-x64";
        // Trailing slashes are trimmed so that ".../windows/" and ".../windows" both give
        // ".../windows/win-x64". Any architecture other than Arm64 gets the x64 feed.
        return feed.TrimEnd('/', '\\') + "/" + arch;
    }

    private void Set(UpdateStage stage)
    {
        Stage = stage;
        Changed?.Invoke();
    }

    /// A finished download sitting on disk is a persistent thing:
    /// the notice is sent once for each version - another run does
    /// not send it again.
    private void TellReady()
    {
        // The stored version is compared, so the notice goes out at most once per release, even
        // across restarts.
        if (services.Settings.UpdateReadyTold == Version) return;

        services.Settings.UpdateReadyTold = Version;
        services.SaveSettings();

        AppNotices.PostForSettings(
            L10n.String("windows.update.notice.ready.title"),
            L10n.String("windows.update.notice.ready.body %@", Version!));
    }

    /// The end of the terms is told once for each end.
    private void TellYearEnded(LicenceStatus status, DateTimeOffset now)
    {
        // EndedYearToTell returns null when this end was already told. The value is saved before
        // posting, so a crash afterward does not repeat the notice.
        if (UpdatePolicy.EndedYearToTell(status, now, services.Settings.UpdatesEndedTold) is not { } ended) return;

        services.Settings.UpdatesEndedTold = ended;
        services.SaveSettings();

        AppNotices.PostForSettings(
            L10n.String("windows.update.notice.ended.title"),
            L10n.String("windows.update.notice.ended.body %@", Version!));
    }
}
