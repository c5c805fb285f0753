/*
 * Lists the recycle bin on every drive, reports its size to the home screen, and lets the user
 * empty it through a phase view. Read lists the bins on a background task, then on the UI thread
 * reconciles the ledger, stores items and drive names, rebuilds the results and picks the phase.
 * Empty shows cleaning progress and removes the items on a background task, posting progress back
 * through the dispatcher. It then shows the outcome and reads again. The _isReading flag allows
 * one read at a time, and reads are dropped while cleaning runs.
 */
using System.Diagnostics;
using QuasaLor.App.Shell;
using QuasaLor.Core.Formatting;
using QuasaLor.Core.Localization;
using QuasaLor.Painel;
using QuasaLor.Painel.Components;
using QuasaLor.Platform.Cleaning;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;

namespace QuasaLor.App.Channels;

/// <summary>
/// The recycle bin across every drive: listed, measured and cleared drive by drive.
/// </summary>
internal sealed class TrashChannel : UserControl
{
    private readonly AppServices _services;
    /// <summary>
    /// Captured at construction, so the control must be built on the UI thread for the cleaning
    /// progress callbacks to be posted back there.
    /// </summary>
    private readonly DispatcherQueue _ui = DispatcherQueue.GetForCurrentThread();
    private readonly ModulePhaseView _phase;
    private readonly TrashResults _results;

    private IReadOnlyList<RecycleBinItem> _items = [];

    /// <summary>What the bin holds, each item read off its drive; setting it refreshes the home reading.</summary>
    public IReadOnlyList<RecycleBinItem> Items
    {
        get => _items;
        private set
        {
            _items = value;
            // The byte total is fixed when the list is set, while the closure rebuilds the
            // localized text each time the reading is shown.
            long bytes = value.Sum(item => item.Size);
            _services.Readings.Report(Channel.Trash, value.Count > 0
                ? new ChannelReading(() => L10n.String("home.reading.trash %@", new ByteDisplay(bytes).Formatted), true)
                : new ChannelReading(() => L10n.String("home.reading.trash.empty"), false));
        }
    }

    /// <summary>The roots the listing covered, for the per-drive filter.</summary>
    public IReadOnlyList<string> Drives { get; private set; } = [];

    /// <summary>Those roots to their friendly name, read alongside the items.</summary>
    private Dictionary<string, string> _driveTitles = [];

    /// <summary>How much the whole listing adds up to.</summary>
    public long TotalBytes => Items.Sum(item => item.Size);

    public TrashChannel(AppServices services)
    {
        _services = services;
        _results = new TrashResults(this);
        _phase = new ModulePhaseView(
            Channel.Trash,
            () => L10n.String("trash.idle.message"),
            () => L10n.String("trash.empty.message"),
            new ModulePhaseActions(Rescan, () => { }, () => { }, Finish),
            _results)
        {
            Destination = CleanDestination.Delete
        };
        Content = _phase;

        // The handler is added on each load and removed on each unload. The first load shows scan
        // progress, and later loads read without it.
        Loaded += (_, _) =>
        {
            _services.Reactivated += Reread;
            Read(showsProgress: !_wasRead, announces: true);
        };
        Unloaded += (_, _) => _services.Reactivated -= Reread;
    }

    private bool _isReading;
    private bool _wasRead;

    /// <summary>Reading again quietly; never announces, since the user did nothing.</summary>
    private void Reread() => Read(showsProgress: false, announces: false);

    public void Measure() => Reread();

    public void Rescan() => Read(showsProgress: true, announces: false);

    /// <summary>
    /// Reads the bin away from the UI thread, largest items first, and names every drive it covered.
    /// </summary>
    private async void Read(bool showsProgress, bool announces)
    {
        // A read that arrives during cleaning is dropped; Empty calls Reread itself once the
        // removal is done.
        if (_isReading || _phase.Phase == PainelPhase.Cleaning) return;
        _isReading = true;
        var steps = new[] { new ScanStep("trash", L10n.String("channel.trash.title"), ScanStepState.Running, 0, null) };
        // Progress is never drawn over the success screen, so a finished outcome stays visible.
        if (showsProgress && _phase.Phase != PainelPhase.Success)
        {
            _phase.Progress = new ScanProgress(steps, 0, null);
            _phase.Show(PainelPhase.Scanning);
        }

        // Taken before the listing starts, so the ledger reconciles against the moment the bins
        // were read.
        var listedAt = DateTime.UtcNow;
        (List<RecycleBinItem> listed, Dictionary<string, string> titled) = await Task.Run(() =>
        {
            (IReadOnlyList<RecycleBinItem> items, IReadOnlyList<string> drives) = RecycleBin.List();
            // Sorted largest first. ToDictionary would throw if the listing returned the same root
            // twice.
            return (items.OrderByDescending(item => item.Size).ToList(),
                    drives.ToDictionary(drive => drive, RecycleBin.DriveTitle));
        });
        _isReading = false;
        // The ledger is saved only when reconciliation reports that it changed.
        if (_services.Ledger.ReconcileTrash(
            listed.Select(item => item.OriginalPath),
            titled.Keys,
            listedAt))
            _services.Ledger.Save();
        // The Stored values are compared in order, so the results are rebuilt only when the
        // listing differs or the user asked for a visible rescan.
        bool changed = !listed.Select(item => item.Stored).SequenceEqual(Items.Select(item => item.Stored));
        Items = listed;
        Drives = [.. titled.Keys];
        _driveTitles = titled;
        _wasRead = true;
        if (changed || showsProgress)
            _results.Rebuild();
        _phase.FoundBytes = TotalBytes;
        // While the outcome is showing, the phase is left alone; Finish moves off it.
        if (_phase.Phase == PainelPhase.Success) return;
        var previous = _phase.Phase;
        _phase.Show(Items.Count > 0 ? PainelPhase.Results : PainelPhase.Idle);
        // No announcement follows a read that showed scan progress, which includes the first load.
        if (announces && previous != PainelPhase.Scanning)
            Announce();
    }

    /// <summary>One drive's friendly name, or the root itself when none was read.</summary>
    public string DriveTitle(string root) => _driveTitles.GetValueOrDefault(root) ?? root;

    /// <summary>How much one drive's bin holds.</summary>
    public long BytesOn(string root) => Items
        .Where(item => string.Equals(item.Drive, root, StringComparison.OrdinalIgnoreCase))
        .Sum(item => item.Size);

    private void Announce()
    {
        string summary = Items.Count == 0
            ? L10n.String("trash.announce.empty")
            : L10n.String("trash.announce.reading", new ByteDisplay(TotalBytes).Spoken, L10n.String("trash.items %lld", Items.Count));
        Painel.Accessibility.PainelA11y.Announce(this, summary);
    }

    /// <summary>
    /// Makes one line per drive, for example three items of 10, 20 and 30 bytes on one drive give a
    /// single line with count 3 and 60 bytes.
    /// </summary>
    private IReadOnlyList<CleanupLine> Lines(IEnumerable<RecycleBinItem> items) =>
        items.GroupBy(item => item.Drive, StringComparer.OrdinalIgnoreCase)
             .Select(drive => new CleanupLine(
                 drive.Key,
                 L10n.String("trash.report.line", DriveTitle(drive.Key)),
                 drive.Count(),
                 drive.Sum(item => item.Size)))
             .ToList();

    /// <summary>Clears the bin, drive by drive.</summary>
    public async void Empty()
    {
        // This snapshot sets the progress total and is the exact set handed to the removal.
        var items = Items;
        if (items.Count == 0 || _phase.Phase != PainelPhase.Results) return;
        if (!_services.Gate.Allows(LicenceAction.EmptyTrash, Empty)) return;

        var progress = new CleaningProgress();
        progress.Start(items.Count);
        _phase.Summary = new CleanupSummary(Lines(items));
        _phase.Cleaning = progress;
        _phase.Show(PainelPhase.Cleaning);

        var clock = Stopwatch.StartNew();
        var backend = RemovalBackends.ForThisMachine();
        RecycleBinReport report = await Task.Run(() => RecycleBin.Empty(backend, items,
            (done, drive) => _ui.TryEnqueue(() => progress.Report(done, drive))));
        clock.Stop();

        // Every item that stayed gets this same failure message.
        string failure = L10n.Core("windows.trash.failure.stayed");
        _phase.Outcome = new CleanupOutcome(
            Lines(report.Removed),
            report.Removed.Sum(item => item.Size),
            clock.Elapsed,
            CleanDestination.Delete,
            [.. report.Left.Select(item => new RemovalFailure(item.OriginalPath, failure))],
            Ledger: _services.RecordBinEmptied(report.Removed));
        _phase.Show(PainelPhase.Success);
        // Setting the items that are left refreshes the home reading at once, before the reread
        // confirms it.
        Items = report.Left;
        _results.Rebuild();
        // The phase is Success here, so this read updates items and sizes but returns before
        // changing the phase.
        Reread();
    }

    private void Finish()
    {
        // Leaves the success screen, then reads quietly so the list matches the disk.
        _phase.Show(Items.Count > 0 ? PainelPhase.Results : PainelPhase.Idle);
        Reread();
    }
}
