/*
 * Lists the apps found by a background inventory read, filters and sorts them for display, and
 * shows the detail of the one chosen. It runs that app's own removal and, once the app is gone or
 * was only rehearsed, scans for what it left behind. The user ticks leftovers, confirms, and they
 * go through the shared cleaner. Chosen, Now, Outcome, Left and the ticked paths are shared state
 * that each step resets or narrows. _results is told of each change so it can redraw, and _phase
 * carries the screen through idle, scanning, results, confirm, cleaning and success.
 */
using QuasaLor.App.Shell;
using QuasaLor.Core.Apps;
using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Localization;
using QuasaLor.Painel;
using QuasaLor.Painel.Accessibility;
using QuasaLor.Painel.Components;
using QuasaLor.Platform.Apps;
using QuasaLor.Platform.Cleaning;
using QuasaLor.Platform.Files;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace QuasaLor.App.Channels;

/// <summary>
/// What is using this disk, installed where. The
/// rows are the apps themselves — name, size, age, when last opened —
/// with the detail of the one chosen. This does not erase: it runs the
/// app's own removal, then offers what it left behind.
/// </summary>
internal sealed class AppsChannel : UserControl
{
    /// <summary>
    /// Names the single scan step and is the key under which a cleaning report is recorded.
    /// </summary>
    const string Step = "apps";

    /// <summary>
    /// Where the chosen app's removal stands; while Waiting, scanning, choosing and asking to
    /// uninstall all return early.
    /// </summary>
    public enum Stage
    {
        /// <summary>No removal running.</summary>
        Ready,
        /// <summary>The channel is waiting for the one it started.</summary>
        Waiting,
        /// <summary>The channel says how it ended.</summary>
        Ended
    }

    readonly AppServices _services;
    readonly DispatcherQueue _ui = DispatcherQueue.GetForCurrentThread();
    readonly ModulePhaseView _phase;
    readonly AppsResults _results;
    /// <summary>
    /// Ticked leftover paths, compared without regard to case, so two spellings of one path count
    /// as one tick.
    /// </summary>
    readonly HashSet<string> _picked = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The whole inventory from the last scan; Visible is the searched and sorted view of it.
    /// </summary>
    IReadOnlyList<InstalledApp> _apps = [];
    /// <summary>
    /// Set only while its run is going and cleared when it ends, so a late cancel request finds
    /// nothing to cancel.
    /// </summary>
    CancellationTokenSource? _scan;
    CancellationTokenSource? _waiting;
    bool _visited;

    public AppSort Sort { get; set; }

    public IReadOnlyList<InstalledApp> Visible { get; private set; } = [];

    public string Search { get; set; } = "";

    public InstalledApp? Chosen { get; private set; }

    public Stage Now { get; private set; }

    public UninstallOutcome? Outcome { get; private set; }

    public IReadOnlyList<string> HeldBy { get; private set; } = [];

    public LeftoverGroup? Left { get; private set; }

    /// <summary>What this run ticked.</summary>
    public IReadOnlyList<CleanupItem> PickedItems =>
        (Left?.Items.Where(item => _picked.Contains(item.Path)) ?? []).ToList();

    public AppsChannel(AppServices services)
    {
        _services = services;
        _results = new AppsResults(this);

        _phase = new ModulePhaseView(
            Channel.Apps,
            () => L10n.String("apps.idle.message"),
            () => L10n.String("apps.empty.message"),
            new ModulePhaseActions(
                StartScan,
                () => _phase.Show(PainelPhase.Results),
                Clean,
                () => _phase.Show(PainelPhase.Results),
                () => _scan?.Cancel(),
                () => services.Open?.Invoke(Channel.Trash)),
            _results)
            {
                ConfirmNote = () => L10n.String("leftovers.confirm.note")
            };
        Content = _phase;

        // Reports this channel's reading to Readings on each phase change: not scanned while idle,
        // scanning while scanning, and otherwise the app count taken at that moment.
        _phase.PhaseChanged += () =>
        {
            var count = _apps.Count;
            services.Readings.Report(Channel.Apps, _phase.Phase switch
            {
                PainelPhase.Idle => ChannelReading.NotScanned,
                PainelPhase.Scanning => ChannelReading.Scanning,
                _ => new ChannelReading(
                    () => L10n.String("home.reading.apps %lld", count),
                    false)
            });
        };

        Loaded += (_, _) =>
        {
            // Once, on entering — not on every re-entry.
            if (_visited) { return; }
            _visited = true;
            StartScan();
        };
    }

    public async void StartScan()
    {
        // A scan never starts over a confirm, a cleaning run or a removal in progress.
        if (_phase.Phase is PainelPhase.Scanning or PainelPhase.Confirm
            or PainelPhase.Cleaning || Now == Stage.Waiting)
        {
            return;
        }

        // Kept so that a cancelled rescan returns to the earlier results instead of dropping them
        // back to idle.
        var previous = _phase.Phase;
        using var scan = _scan = new CancellationTokenSource();
        var cancel = scan.Token;

        _phase.Progress = new ScanProgress(Steps(ScanStepState.Running));
        _phase.Show(PainelPhase.Scanning);

        IReadOnlyList<InstalledApp> apps;
        try
        {
            // Progress arrives on the worker thread and is queued onto the UI thread. It only
            // lands while still scanning, so a callback that arrives after a cancel does not
            // overwrite the phase shown.
            apps = await Task.Run(
                () => AppInventory.Read(
                    (done, _, name) => _ui.TryEnqueue(() =>
                    {
                        if (_phase.Phase == PainelPhase.Scanning)
                        {
                            _phase.Progress = new ScanProgress(Steps(ScanStepState.Running), done, name);
                        }
                    }),
                    cancel),
                cancel);
        }
        catch (OperationCanceledException)
        {
            _phase.Show(previous == PainelPhase.Results ? PainelPhase.Results : PainelPhase.Idle);
            return;
        }
        finally
        {
            _scan = null;
        }

        // A new list invalidates the choice, the removal stage, the leftovers and the ticks, which
        // all referred to the old one.
        _apps = apps;
        Chosen = null;
        Now = Stage.Ready;
        Left = null;
        _picked.Clear();
        ListChanged();
        _results.DetailChanged();

        _phase.FoundSpoken = L10n.String("apps.list.count %lld", apps.Count);
        _phase.Show(apps.Count > 0 ? PainelPhase.Results : PainelPhase.Empty);
    }

    internal static ScanStep[] Steps(ScanStepState state) =>
    [
        new(Step, L10n.String("apps.step.apps"), state)
    ];

    /// <summary>
    /// Search and Sort are plain properties; after changing either, this must be called for Visible
    /// and the rows to follow.
    /// </summary>
    public void ListChanged()
    {
        Visible = AppOrder.Sorted(AppOrder.Matching(_apps, Search), Sort);
        _results.Rebuild();
    }

    public async void Choose(InstalledApp app)
    {
        // Choosing the app already chosen keeps its outcome and leftovers instead of clearing
        // them.
        if (Now == Stage.Waiting || Chosen == app) { return; }

        Chosen = app;
        Now = Stage.Ready;
        Outcome = null;
        Left = null;
        HeldBy = [];
        _picked.Clear();
        _results.ChosenMoved();
        _results.DetailChanged();

        // The names of what is running from there.
        if (app.InstallFolder is not { } folder) { return; }

        // Checked off the UI thread; if the user moves to another app meanwhile, the answer is
        // dropped rather than shown under the wrong app.
        var holding = await Task.Run(() => RunningApps.Holding(folder));
        if (Chosen != app || holding.Count == 0) { return; }

        HeldBy = holding;
        _results.DetailChanged();
    }

    /// <summary>Asks first; the removal is the app's own.</summary>
    public void AskToUninstall()
    {
        // Only an app with no Blocker, and only when no removal is waiting or ended, can be
        // offered for removal.
        if (Chosen is not { Blocker: null } app || Now != Stage.Ready) { return; }

        PainelDialog.Present(
            () => L10n.String("windows.apps.confirm.title %@", app.Name),
            () => L10n.String("windows.apps.confirm.message"),
            () => L10n.String("apps.uninstall"),
            () => Uninstall(app));
    }

    async void Uninstall(InstalledApp app)
    {
        // Kept in _waiting so StopWaiting can cancel this removal while it runs.
        using var waiting = _waiting = new CancellationTokenSource();

        Now = Stage.Waiting;
        _results.DetailChanged();
        PainelA11y.Announce(this, L10n.String("windows.apps.waiting.message"));

        var outcome = await AppUninstaller.ForThisMachine().RunAsync(app, waiting.Token);
        _waiting = null;

        Outcome = outcome;
        Now = Stage.Ended;

        // Gone or never staged: the leftovers are the product. Otherwise
        // there is nothing beside the app's own folder to offer.
        if (outcome is UninstallOutcome.Removed or UninstallOutcome.Rehearsed)
        {
            // The app leaves the list before the leftover scan, so the scanner is handed only the
            // apps that remain.
            _apps = _apps.Where(other => other != app).ToList();
            var others = _apps;
            // Passes a default token, so this scan cannot be cancelled.
            var left = await Task.Run(() => new LeftoverScanner(
                PathGate.ForThisUser(), LeftoverRoots.ForThisUser()).After(app, others, default));
            // The user may have chosen another app while this ran; the leftovers and the outcome
            // belong to this one, so they are neither shown nor announced under the new choice.
            if (Chosen != app) { ListChanged(); return; }
            Left = left;
            ListChanged();
        }

        _results.DetailChanged();
        PainelA11y.Announce(this, OutcomeText());
    }

    public void StopWaiting() => _waiting?.Cancel();

    public string OutcomeText()
    {
        // With nothing chosen the name is empty, and the text still forms.
        var name = Chosen?.Name ?? "";
        // Any other outcome, null included, reads as a failure.
        return Outcome switch
        {
            UninstallOutcome.Removed => L10n.String("windows.apps.result.gone %@", name),
            UninstallOutcome.Rehearsed => L10n.String("windows.apps.result.rehearsal"),
            UninstallOutcome.StillInstalled => L10n.String("windows.apps.result.still %@", name),
            UninstallOutcome.Stopped => L10n.String("windows.apps.result.stopped"),
            UninstallOutcome.Declined => L10n.String("apps.handOff.cancelled"),
            _ => L10n.String("windows.apps.result.failed %@", name)
        };
    }

    /// <summary>
    /// Returns to no choice; Visible and the inventory are untouched.
    /// </summary>
    public void Finish()
    {
        Chosen = null;
        Now = Stage.Ready;
        Outcome = null;
        Left = null;
        _picked.Clear();
        _results.ChosenMoved();
        _results.DetailChanged();
    }

    public bool IsPicked(CleanupItem item) => _picked.Contains(item.Path);

    public void SetPicked(CleanupItem item, bool on)
    {
        // Each tick change is passed on so the rows and totals can follow.
        if (on) { _picked.Add(item.Path); } else { _picked.Remove(item.Path); }
        _results.PickedChanged();
    }

    /// <summary>
    /// All ticked items fold into one line under the leftover group. Without a group, the id and
    /// title are empty.
    /// </summary>
    IReadOnlyList<CleanupLine> Lines(IReadOnlyList<CleanupItem> items) =>
    [
        new CleanupLine(Left?.Id ?? "", Left?.Title ?? "", items.Count, CleanupItems.TotalSize(items))
    ];

    /// <summary>The confirmation is the money moment.</summary>
    public async void AskToClean()
    {
        // Nothing ticked means no confirmation.
        var picked = PickedItems;
        if (picked.Count == 0) { return; }
        // If the licence gate refuses, nothing more happens here; the gate is handed this method
        // itself.
        if (!_services.Gate.Allows(LicenceAction.Uninstall, AskToClean)) { return; }

        _phase.Destination = _services.Destination;
        // The summary is computed for the current removal mode, and Clean later reads its TooBig
        // list.
        _phase.Summary = await CleanupFlow.Summary(Lines(picked), picked, _services.Settings.Removal);
        _phase.Show(PainelPhase.Confirm);
    }

    async void Clean()
    {
        var items = PickedItems;
        // Re-reads the ticks at confirm time; with no ticks or no leftover group, nothing is
        // removed.
        if (items.Count == 0 || Left is not { } left) { return; }

        var mode = _services.Settings.Removal;
        // Paths the summary flagged as too big go to the cleaner; with no summary the set is
        // empty.
        var tooBig = _phase.Summary?.TooBig.Select(item => item.Path)
            .ToHashSet(StringComparer.OrdinalIgnoreCase) ?? [];

        var progress = new CleaningProgress();
        progress.Start(items.Count);
        _phase.Cleaning = progress;
        _phase.Show(PainelPhase.Cleaning);

        var clock = System.Diagnostics.Stopwatch.StartNew();
        // Each step of progress is queued onto the UI thread before it updates the cleaning view.
        var report = await _services.MakeCleaner().RemoveAsync(
            items, mode, tooBig,
            step => _ui.TryEnqueue(() => progress.Report(step.Done, step.Current)));
        clock.Stop();

        var removed = report.Removed.Select(item => item.Path)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Records the report under the step key with the count of removed paths, and keeps the
        // returned reading for the outcome.
        var reading = _services.Record(Step, report, removed.Count);

        // The outcome counts only what was really removed. For example, with two ticked and one
        // removed, the line shows one item and its size.
        var lines = Lines(items.Where(item => removed.Contains(item.Path)).ToList());

        // What is still there is still there; a second pass finds it.
        Left = left with { Items = left.Items.Where(item => !removed.Contains(item.Path)).ToList() };
        _picked.ExceptWith(removed);
        _results.DetailChanged();

        _phase.Outcome = new CleanupOutcome(lines, report.Bytes, clock.Elapsed,
            _services.Destination, CleanupFlow.Failures(report), reading);
        _phase.Show(PainelPhase.Success);
    }
}
