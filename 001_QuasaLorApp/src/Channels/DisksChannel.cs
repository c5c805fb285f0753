using System.Diagnostics;
using QuasaLor.App.Shell;
using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Disk;
using QuasaLor.Core.Localization;
using QuasaLor.Painel;
using QuasaLor.Painel.Components;
using QuasaLor.Painel.Accessibility;
using QuasaLor.Platform.Cleaning;
using QuasaLor.Platform.Disks;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace QuasaLor.App.Channels;

/// The Disks channel: the drives plugged into this machine (internal, external,
/// removable, network, mounted disk image), each one's junk, and the option to
/// eject it.
internal sealed class DisksChannel : UserControl
{
    private const int MillisecondsBetweenChecks = 2000;

    private readonly AppServices _services;
    private readonly ModulePhaseView _phase;
    private readonly DisksResults _results;
    private readonly DispatcherTimer _watch = new() { Interval = TimeSpan.FromMilliseconds(MillisecondsBetweenChecks) };

    /// Which junk each drive holds, keyed by its root, once its scan has settled.
    private readonly Dictionary<string, IReadOnlyList<VolumeJunkGroup>> _junk = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Keys are "root|kind" and compared case-sensitively, unlike the other sets; everything starts
    /// checked and only unticked kinds are stored, so a unticked choice survives a rescan.
    /// </summary>
    private readonly HashSet<string> _unchecked = new();
    private readonly HashSet<string> _scanning = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> _ejecting = new(StringComparer.OrdinalIgnoreCase);
    private readonly DispatcherQueue _ui = DispatcherQueue.GetForCurrentThread();

    /// The letters as of the last check -- the cheap probe decides when to look again.
    private uint _letters;
    /// The drive a confirmed clean is working on, while the page is between phases.
    private string? _cleaning;

    public IReadOnlyList<VolumeInfo> Disks { get; private set; } = Array.Empty<VolumeInfo>();

    /// The junk a drive holds, or nothing while it has not been scanned.
    public IReadOnlyList<VolumeJunkGroup> Junk(VolumeInfo disk) =>
        _junk.GetValueOrDefault(disk.Root) ?? Array.Empty<VolumeJunkGroup>();

    public bool IsScanning(VolumeInfo disk) => _scanning.Contains(disk.Root);

    /// Whether the drive is being disconnected right now, to disable its buttons.
    public bool IsEjecting(VolumeInfo disk) => _ejecting.Contains(disk.Root);

    public bool IsChecked(VolumeInfo disk, VolumeJunkKind kind) =>
        !_unchecked.Contains($"{disk.Root}|{kind}");

    /// Everything checked on a drive -- what "Clean up" and the confirmation name.
    public IReadOnlyList<VolumeJunkGroup> Checked(VolumeInfo disk) =>
        Junk(disk).Where(group => IsChecked(disk, group.Kind)).ToList();

    /// What every drive holds together -- what Home's reading speaks about.
    public long TotalJunk => Disks.Sum(disk => Junk(disk).Sum(group => group.Size));

    public DisksChannel(AppServices services)
    {
        _services = services;
        _results = new DisksResults(this);
        _phase = new ModulePhaseView(
            Channel.Disks,
            () => L10n.String("disks.summary.caption"),
            () => L10n.String("disks.empty.title"),
            new ModulePhaseActions(ReadDisks, () => _phase.Show(PainelPhase.Results),
                Clean, Finish),
            _results)
        {
            ConfirmNote = () => L10n.String("disks.confirm.note")
        };
        Content = _phase;

        _watch.Tick += (_, _) =>
        {
            // Every two seconds only the cheap letter mask is compared; the full read runs only
            // when a letter was added or removed.
            if (Volumes.MountedLetters() != _letters) ReadDisks();
        };
        Loaded += (_, _) => { _watch.Start(); ReadDisks(); };
        Unloaded += (_, _) => _watch.Stop();
    }

    /// True while the page is between phases -- a cleaning in progress keeps its
    /// screen, so a refresh never throws it away.
    private bool IsBusy => _phase.Phase is PainelPhase.Confirm or PainelPhase.Cleaning or PainelPhase.Success;

    /// One reading of the drives, and a scan of each one's junk once they are told.
    /// Called when the page opens and while it stays open.
    public async void ReadDisks()
    {
        // A page on the confirm, cleaning or results screen is left alone; the timer or a finished
        // eject only refreshes once the page is back on the summary.
        if (IsBusy) return;

        // The letters are taken before the full read, so a drive that appears during the read
        // changes the mask again and triggers one more reading on the next tick.
        _letters = Volumes.MountedLetters();
        var read = await Task.Run(Volumes.Read);
        // The page may have entered a clean while the drives were read on a worker thread, so the
        // check runs again before anything is replaced.
        if (IsBusy) return;

        // A drive that went away since the last reading is not listed any more.
        var gone = Disks.Select(disk => disk.Root).Except(read.Select(disk => disk.Root), StringComparer.OrdinalIgnoreCase).ToList();
        // Only drives never scanned are scanned; a drive keeps its earlier junk across readings
        // until it leaves or is cleaned. Protected drives are listed but never scanned.
        var news = read.Where(disk => !_junk.ContainsKey(disk.Root) && !disk.IsProtected).ToList();
        foreach (var root in gone) _junk.Remove(root);

        Disks = read;
        ShowDisks();
        // Each drive's junk settles on its own, so a slow one never holds back the list.
        foreach (var disk in news) ScanJunk(disk);
    }

    /// Brings the drives and their junk onto the page, and Home's reading up to date.
    private void ShowDisks()
    {
        _results.Rebuild();
        _phase.FoundBytes = TotalJunk;
        _services.Readings.Report(Channel.Disks, Disks.Count == 0
            ? new(() => L10n.String("home.reading.disks.none"), Lit: false)
            : TotalJunk > 0 ? ChannelReading.Found(TotalJunk) : new(() => L10n.String("home.reading.disks %lld", Disks.Count), Lit: false));

        // Readings and scans still update the totals while busy, but only switch the screen when
        // no clean is under way.
        if (!IsBusy) _phase.Show(Disks.Count > 0 ? PainelPhase.Results : PainelPhase.Empty);
    }

    private async void ScanJunk(VolumeInfo disk)
    {
        // A drive already being scanned is skipped, so overlapping readings never start a second
        // scan of the same root.
        if (!_scanning.Add(disk.Root)) return;
        _results.Rebuild();

        IReadOnlyList<VolumeJunkGroup> groups = Array.Empty<VolumeJunkGroup>();
        try
        {
            // The recycle-bin listing is taken fresh for every scan, so each drive's Trash group
            // reflects the bin at that moment.
            groups = await Task.Run(() => VolumeJunkScanner.Scan(disk.Root, RecycleBin.List().Item1));
        }
        catch (Exception exception) when (exception is IOException
            or UnauthorizedAccessException or OperationCanceledException) { }

        // A failed scan still stores an empty list, which marks the drive as settled so it is not
        // rescanned on every reading.
        _scanning.Remove(disk.Root);
        _junk[disk.Root] = groups;
        ShowDisks();
    }

    /// Checks or unchecks one kind of junk on a drive.
    public void SetChecked(VolumeInfo disk, VolumeJunkKind kind, bool on)
    {
        // Unticking then re-ticking leaves no entry behind, keeping the set to the kinds the
        // person turned off.
        if (on) _unchecked.Remove($"{disk.Root}|{kind}");
        else _unchecked.Add($"{disk.Root}|{kind}");
        _results.Rebuild();
    }

    /// Lands the Large Files and Lens pages on the drive and opens Large Files.
    public void ScanIn(VolumeInfo disk)
    {
        _services.Large.ChooseDisk(disk.Root, scan: false);
        _services.Lens.ChooseDisk(disk.Root);
        _services.Open?.Invoke(Channel.Large);
    }

    /// Disconnects the drive, and says so plainly when it will not let go.
    public async void Eject(VolumeInfo disk)
    {
        // A second click while the drive is disconnecting does nothing; the set also disables its
        // buttons through the rebuild.
        if (!_ejecting.Add(disk.Root)) return;
        _results.Rebuild();

        var outcome = await Task.Run(() => DiskEjector.Eject(disk.Root));
        _ejecting.Remove(disk.Root);

        if (outcome == EjectOutcome.Ejected)
        {
            PainelA11y.Announce(this, L10n.String("disks.announce.ejected", disk.Title), highPriority: true);
            ReadDisks();
            return;
        }

        // The rebuild re-enables the buttons before the dialog offers a retry, which goes back
        // through the same guard.
        _results.Rebuild();
        PainelDialog.Present(() => L10n.String("disks.eject.refused"), () =>
            outcome == EjectOutcome.InUse
                ? L10n.String("windows.disks.eject.inUse", disk.Title)
                : L10n.String("windows.disks.eject.cant", disk.Title),
            () => L10n.String("disks.eject.retry"), () => Eject(disk));
    }

    /// "Clean up" on the shelf: puts the drive's checked junk on the
    /// confirmation screen and asks.
    public async void AskToClean(VolumeInfo disk)
    {
        var groups = Checked(disk);
        if (groups.Count == 0) return;
        // When the gate refuses, it is given this same call to retry, so the request resumes after
        // the licence check instead of being lost.
        if (!_services.Gate.Allows(LicenceAction.Clean, () => AskToClean(disk))) return;

        // Only the root is kept: Clean looks the drive up again and re-reads its checked junk, so
        // a drive removed in the meantime sends the page back to the summary.
        _cleaning = disk.Root;

        _phase.Destination = CleanDestination.Delete;
        // Every path is entered with size 0, so the confirmation counts items while the byte
        // totals come from the group lines.
        var items = groups.SelectMany(group => group.Paths)
            .Select(path => new CleanupItem(path, 0L, null, true)).ToList();
        _phase.Summary = await CleanupFlow.Summary(Lines(groups), items, RemovalMode.Delete);
        _phase.Show(PainelPhase.Confirm);
    }

    private static IReadOnlyList<CleanupLine> Lines(IEnumerable<VolumeJunkGroup> groups) =>
        groups.Select(group => new CleanupLine(
            group.Kind.ToString(), DiskJunkTitles.Title(group.Kind), group.Count, group.Size)).ToList();

    private async void Clean()
    {
        var disk = Disks.FirstOrDefault(found => string.Equals(found.Root, _cleaning,
            StringComparison.OrdinalIgnoreCase));
        if (disk is null) { _phase.Show(PainelPhase.Results); return; }

        var groups = Checked(disk);
        var paths = groups.SelectMany(group => group.Paths)
            .Select(path => new CleanupItem(path, 0L, null, true)).ToList();

        var progress = new CleaningProgress();
        // At least 1 step is started, so a Trash-only clean with no paths still gives the progress
        // a nonzero total.
        progress.Start(Math.Max(paths.Count, 1));
        _phase.Cleaning = progress;
        _phase.Show(PainelPhase.Cleaning);

        var clock = Stopwatch.StartNew();
        // Progress arrives off the UI thread and is queued back onto it before touching the
        // progress object.
        var report = await _services.MakeCleaner().RemoveAsync(paths, RemovalMode.Delete,
            progress: step => _ui.TryEnqueue(() => progress.Report(step.Done, step.Current)));

        // When Trash is checked, the Recycle Bin items on this drive are emptied
        // too, and their bytes count with the rest.
        var trashed = 0L;
        // Bin items are matched to this drive by root, case-insensitively; e.g. 300 MB removed
        // from files plus 40 MB from the bin reports 340 MB.
        if (groups.Any(group => group.Kind == VolumeJunkKind.Trash))
        {
            var backend = RemovalBackends.ForThisMachine();
            var emptied = await Task.Run(() => RecycleBin.Empty(backend,
                RecycleBin.List().Item1.Where(item => string.Equals(item.Drive, disk.Root,
                    StringComparison.OrdinalIgnoreCase)).ToList()));
            trashed = emptied.Removed.Sum(item => item.Size);
            _services.RecordBinEmptied(emptied.Removed);
        }

        clock.Stop();
        var ledger = _services.Record("disks", report, report.Removed.Count);

        _phase.Outcome = new CleanupOutcome(Lines(groups), report.Bytes + trashed, clock.Elapsed,
            CleanDestination.Delete, CleanupFlow.Failures(report), ledger);
        // The drive's junk is dropped so the next reading, after Finish, scans it again instead of
        // showing what was just removed.
        _junk.Remove(disk.Root);
        _phase.Show(PainelPhase.Success);
    }

    private void Finish()
    {
        _phase.Show(PainelPhase.Results);
        ReadDisks();
    }
}

/// Wording shared by the page and its results.
internal static class DiskJunkTitles
{
    /// How a volume's kind is named on its card.
    public static string Kind(VolumeKind kind) => L10n.String(kind switch
    {
        VolumeKind.External => "disks.kind.external",
        VolumeKind.Removable => "disks.kind.removable",
        VolumeKind.Network => "disks.kind.network",
        VolumeKind.DiskImage => "disks.kind.diskImage",
        _ => "disks.kind.internal"
    });

    /// How each kind of junk is named to the person.
    public static string Title(VolumeJunkKind kind) => kind switch
    {
        VolumeJunkKind.Trash => L10n.Core("core.disks.junk.trash"),
        VolumeJunkKind.AppleDouble => L10n.Core("core.disks.junk.appleDouble"),
        VolumeJunkKind.DsStore => L10n.Core("core.disks.junk.dsStore"),
        _ => L10n.String("windows.disks.junk.thumbnails")
    };

}
