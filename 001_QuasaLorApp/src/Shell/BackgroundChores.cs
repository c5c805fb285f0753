using QuasaLor.App.Channels;
using QuasaLor.Core.Apps;
using QuasaLor.Core.Formatting;
using QuasaLor.Core.Localization;
using QuasaLor.Core.Schedule;
using QuasaLor.Core.Settings;
using QuasaLor.Painel;
using QuasaLor.Platform.Agent;
using QuasaLor.Platform.Apps;
using Microsoft.UI.Xaml;

namespace QuasaLor.App.Shell;

/// Things that happen because time passed, not because somebody
/// clicked. In the tray everything happens while there is no
/// window: the timers are started once and the periods are
/// confirmed against the clock every time the lap comes around,
/// and one more time if somebody opens the window.
internal sealed class BackgroundChores(
    AppSettings settings,
    AppServices services,
    Action save,
    Func<bool> panelInUse)
{
    /// <summary>
    /// One timer runs both chores on the same lap. Each chore decides for itself whether it is due.
    /// </summary>
    private readonly DispatcherTimer _timer = new() { Interval = ScanSchedule.CheckInterval };
    private bool _running;

    public void Start()
    {
        _timer.Tick += async (_, _) => await WakeAsync();
        _timer.Start();
    }

    public async Task WakeAsync()
    {
        // A lap that arrives while the previous one is still awaiting is skipped, not queued. The
        // flag works because the dispatcher runs everything on one thread.
        if (_running) return;
        _running = true;

        try
        {
            // The scan and the outdated check run in sequence, so a slow scan delays the outdated
            // check until the same lap.
            await ScanIfDue();
            await OutdatedIfDue();
        }
        finally
        {
            _running = false;
        }
    }

    private async Task ScanIfDue()
    {
        var now = DateTimeOffset.Now;
        if (!settings.ScanSchedule.IsDue(now, TimeZoneInfo.Local)) return;

        var (onBattery, onLowPower) = PowerNow.Read();
        // The scan waits if the panel is in use or either search is already busy. This keeps a
        // background scan from competing with a scan the user started.
        if (ScanSchedule.ShouldWait(onBattery, onLowPower,
            panelInUse() || services.Junk.IsBusy || services.Leftovers.IsBusy)) return;

        // The moment is recorded before the search and not after
        // it: a search that takes minutes would otherwise be due
        // again on the next lap, and a failed or cancelled one
        // would be tried again for no reason: a run counts whether
        // or not it finds anything.
        settings.ScanSchedule = settings.ScanSchedule.MarkRun(now);
        save();

        // The same two searches the window runs.
        await services.Junk.ScanAsync();
        await services.Leftovers.ScanAsync();

        // The two totals are added before the threshold test. For example, 300 MB of junk and 250
        // MB of leftovers is tested as 550 MB.
        var found = services.Junk.FoundBytes + services.Leftovers.FoundBytes;
        if (ScanSchedule.ShouldNotify(found, settings.ScanMinimumBytes))
        {
            AppNotices.Post(
                L10n.String("schedule.notify.title %@", new ByteDisplay(found).Formatted),
                L10n.String("schedule.notify.body"),
                Channel.Junk);
        }
    }

    private async Task OutdatedIfDue()
    {
        var now = DateTimeOffset.Now;
        if (!settings.NotifyOutdated || !DailyLimit.IsDue(settings.OutdatedLastRun, now)) return;

        // Settled before the search, for the reason the scan's is:
        // one that fails or is cancelled is not asked again for
        // nothing.
        settings.OutdatedLastRun = now;
        save();

        // The catalogue check runs on a thread-pool thread so the dispatcher stays free. It is
        // given no cancellation token, so it cannot be cancelled.
        var check = await Task.Run(() => WingetCatalog.ForThisMachine().Check(CancellationToken.None));

        // Only the updates the Updates screen shows are counted. An empty result posts nothing,
        // but the day still counts as checked.
        var visible = check.Updates.Visible(settings.IgnoredUpdates);
        if (visible.Count > 0)
        {
            AppNotices.Post(
                L10n.String("menubar.notify.title %lld", visible.Count),
                L10n.String("menubar.notify.body"),
                Channel.Updates);
        }
    }
}
