using System.Diagnostics;
using System.IO;
using QuasaLor.App.Shell;
using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Disk;
using QuasaLor.Core.Localization;
using QuasaLor.Painel;
using QuasaLor.Painel.Components;
using QuasaLor.Platform.Files;
using QuasaLor.Platform.Large;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace QuasaLor.App.Channels;

/// <summary>"Grandes": every file large enough, whatever the kind, in one view over the disk. It
/// removes whole files, and only after confirming them.</summary>
sealed class LargeChannel : UserControl
{
    /// <summary>The most candidate roots the progress names on their own line.</summary>
    const int MostSteps = 12;

    /// <summary>The step that rolls every root left over once <see cref="MostSteps"/> is exceeded into
    /// one. It is an id of its own, so no folder name may ever collide with it.</summary>
    const string OtherStep = "other";

    readonly DispatcherQueue _ui = DispatcherQueue.GetForCurrentThread();

    readonly AppServices _services;
    readonly ModulePhaseView _phase;
    readonly LargeResults _results;
    CancellationTokenSource? _scan;

    IReadOnlyList<LargeFile> _files = [];
    /// <summary>
    /// Paths are compared without regard to case, the same way the removal sets below compare them.
    /// </summary>
    readonly HashSet<string> _selection = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The smallest size a file must have — in other words, the one the choice picks.</summary>
    public long MinimumSize { get; set; } = SizeOptions[1];

    public LargeFileAge Age { get; set; }
    public FileKind? Kind { get; set; }
    public LargeFileSort Sort { get; set; }

    /// <summary>True while the last access time was read honestly; the views over the result say the
    /// true age then.</summary>
    public bool LastAccessKept { get; private set; } = true;

    /// <summary>What the filters and the sort leave on screen.</summary>
    public IReadOnlyList<LargeFile> Visible { get; private set; } = [];

    /// <summary>The files on screen that are marked for removal.</summary>
    public List<LargeFile> Selected => [.. Visible.Where(file => _selection.Contains(file.Path))];

    public bool IsSelected(LargeFile file) => _selection.Contains(file.Path);

    public LargeChannel(AppServices services)
    {
        _services = services;
        _results = new LargeResults(services, this);

        _phase = new ModulePhaseView(
            Channel.Large,
            () => L10n.String("large.idle.message"),
            () => L10n.String("large.empty.message"),
            new ModulePhaseActions(StartScan, () => _phase.Show(PainelPhase.Results), Clean, Finish,
                () => _scan?.Cancel(),
                () => services.Open?.Invoke(Channel.Trash),
                DeselectTooBig),
            _results)
        {
            // One note under the confirmation, naming the files that live in the cloud.
            ConfirmNote = ConfirmNote
        };
        Content = _phase;

        // The reading goes by the phase: every phase change reports it to the one place that owns
        // the list.
        _phase.PhaseChanged += () =>
        {
            // The count is taken when the phase changes, so the reading keeps the number of files
            // from that moment.
            var count = _files.Count;
            services.Readings.Report(Channel.Large, _phase.Phase switch
            {
                PainelPhase.Idle => ChannelReading.NotScanned,
                PainelPhase.Scanning => ChannelReading.Scanning,
                _ => new ChannelReading(() => L10n.String("home.reading.files %lld", count), count > 0)
            });
        };
    }

    string ConfirmNote()
    {
        // The count covers only files both on screen and selected, the same set the confirmation
        // lists.
        var cloud = Selected.Count(file => file.IsInCloud);
        return cloud > 0
            ? L10n.String("large.confirm.icloud %lld", cloud)
            : L10n.String("large.confirm.note");
    }

    /// <summary>The disk the biggest-files scan runs over, or null for the one Windows lives on.</summary>
    public string? DiskRoot { get; private set; }

    /// <summary>Picks the disk to scan; the one Windows is on is no choice of its own, so it is null.</summary>
    public void ChooseDisk(string root, bool scan = true)
    {
        // The system disk is stored as null, so it always resolves through SystemFacts rather than
        // a fixed drive letter.
        DiskRoot = string.Equals(root, Path.GetPathRoot(Environment.SystemDirectory),
            StringComparison.OrdinalIgnoreCase) ? null : root;
        if (scan)
        {
            StartScan();
        }
    }

    /// <summary>Walks every folder there is on this disk and shows the progress, which names
    /// every folder being walked.</summary>
    public async void StartScan()
    {
        // A scan already running (still listing its areas while _scan is set), or a confirmation
        // or removal under way, is left alone.
        if (_scan is not null || _phase.Phase is PainelPhase.Scanning or PainelPhase.Confirm or PainelPhase.Cleaning)
        {
            return;
        }
        // Without a root the method returns before any phase change, so the screen stays as it
        // was.
        var root = DiskRoot ?? SystemFacts.Root(KnownRoot.UserProfile);
        if (root is null)
        {
            return;
        }
        // The phase before the scan is remembered so that a cancelled rescan can return to the
        // results it replaced instead of dropping them.
        var interrupted = _phase.Phase;
        // _scan is what the cancel action reaches. The source is disposed when this method
        // returns, and the finally block clears the field first so no later cancel reaches a
        // disposed source.
        using var cancel = _scan = new CancellationTokenSource();
        var cancellation = cancel.Token;

        // What access times are worth under the rights the user has got — read once, here, so the
        // result and the age column are honest about the same thing.
        var honest = LastAccess.IsKept();
        // The scanner is given the smallest size option, not MinimumSize, so raising the size
        // filter later only narrows the list and never needs a new scan.
        var scanner = new LargeFileScanner(root, SizeOptions[0], PathGate.ForThisUser(), honest);

        // The candidate roots, named before a single file is walked: the user is told what the scan
        // is on its way across, and what each step is reading.
        var areas = await Task.Run(scanner.Areas, cancellation);
        var steps = Steps(areas).ToArray();
        var bytes = new Dictionary<string, long>();
        string? current = null;
        var count = 0;
        string? shownPath = null;

        // One place carries the bar over, so the scan and its early end can never disagree about how
        // much of the disk has been read.
        void Advance()
        {
            // The array is copied because State keeps rewriting the steps in place, and the
            // progress already handed over must not change under the view.
            _phase.Progress = new ScanProgress(steps.ToArray(), count, shownPath);
        }

        // Sets the state of one step, together with the bytes found under it so far.
        void State(string id, ScanStepState state)
        {
            for (var b = 0; b < steps.Length; b++)
            {
                if (steps[b].Id == id)
                {
                    steps[b] = steps[b] with
                    {
                        State = state,
                        Bytes = bytes.GetValueOrDefault(id)
                    };
                }
            }
        }

        // The step a file is read against: the root it lies under, or the one that rolls every area
        // that is past MostSteps into one.
        string? Area(string path)
        {
            // Under the scan's own root, by construction — the walker only ever looks inside it.
            var start = root.EndsWith(Path.DirectorySeparatorChar) ? root.Length : root.Length + 1;
            // The root length is counted with or without its trailing separator. "C:\" gives a
            // start of 3, and "D:\Data" gives 8, which also skips the separator after it.
            var relative = path.Length > start ? path[start..] : "";
            var separator = relative.IndexOf(Path.DirectorySeparatorChar);
            if (separator < 0)
            {
                // A file lying directly in the root has no area, so its bytes are counted in no
                // step, though it still adds to the count.
                return null;
            }
            var area = Path.Combine(root, relative[..separator]);
            if (!steps.Any(step => step.Id == area))
            {
                // Past the steps that are named next to the bar, but still somewhere on the disk.
                return steps.Any(step => step.Id == OtherStep) ? OtherStep : null;
            }
            return area;
        }

        Advance();
        _phase.Show(PainelPhase.Scanning);

        // The work goes off the thread the screen is drawn on; the progress comes back through the
        // dispatcher queue.
        try
        {
            var found = await Task.Run(() => scanner.Scan(scanEvent =>
            {
                _ui.TryEnqueue(() =>
                {
                    // A scan that finished between the thread that walked the disk and this one
                    // being drawn must not repaint the progress over what is shown now.
                    if (_phase.Phase != PainelPhase.Scanning)
                    {
                        return;
                    }
                    switch (scanEvent)
                    {
                        case LargeFileScanEvent.Entered into:
                            // An area not named among the steps is shown as the rolled-up step. If
                            // there is no such step, State finds no match and changes nothing.
                            var area = steps.Any(step => step.Id == into.Area)
                                ? into.Area
                                : OtherStep;
                            if (area != current)
                            {
                                // Only one step is in the Reading state at a time. The one being
                                // left is closed as Done before the next opens.
                                if (current is not null)
                                {
                                    State(current, ScanStepState.Done);
                                }
                                current = area;
                                State(area, ScanStepState.Running);
                            }
                            shownPath = into.Area;
                            break;
                        case LargeFileScanEvent.Found found:
                            count++;
                            if (Area(found.File.Path) is { } step)
                            {
                                bytes[step] = bytes.GetValueOrDefault(step) + found.File.Size;
                            }
                            break;
                    }
                    Advance();
                });
            }, cancellation), cancellation);

            _files = found;
            LastAccessKept = honest;
            // Selected paths from an earlier scan are dropped, since they may no longer exist or
            // match anything listed.
            _selection.Clear();
            FiltersChanged();
            // The size found is what the current filters show, not everything the scanner
            // returned.
            _phase.FoundBytes = Visible.Sum(file => file.Size);
            _phase.Show(_files.Count > 0 ? PainelPhase.Results : PainelPhase.Empty);
        }
        catch (OperationCanceledException)
        {
            // A cancelled scan lands on Idle unless results were on screen before it began.
            _phase.Show(interrupted == PainelPhase.Results ? PainelPhase.Results : PainelPhase.Idle);
        }
        finally
        {
            _scan = null;
        }
    }

    /// <summary>The steps a scan of these roots is split into — at most <see cref="MostSteps"/> candidate
    /// roots named on their own line, and the rest rolled into a step of its own.</summary>
    static IEnumerable<ScanStep> Steps(IReadOnlyList<string> areas)
    {
        static ScanStep Step(string area) => new(area, Path.GetFileName(area), ScanStepState.Waiting);

        if (areas.Count <= MostSteps)
        {
            return areas.Select(Step);
        }
        // One slot is kept for the rolled-up step, so there are never more than MostSteps lines.
        // With 20 areas, for example, 11 are named and the other 9 share the "other" line.
        return areas.Take(MostSteps - 1).Select(Step).Append(new ScanStep(OtherStep,
            L10n.String("large.scan.otherFolders"),
            ScanStepState.Waiting));
    }

    /// <summary>Re-draws the results after a filter or the sort moved.</summary>
    public void FiltersChanged()
    {
        var filter = new LargeFileFilter(MinimumSize, Age, Kind);
        var now = DateTime.UtcNow;
        // One clock reading is used for the whole pass, so every file's age is judged against the
        // same moment.
        Visible = LargeFileOrder.Sorted(_files.Where(file => filter.Matches(file, now)), Sort);
        _results.Rebuild();
    }

    /// <summary>Adds or removes one file from the set the confirmation will be asked about.</summary>
    public void SetSelected(LargeFile file, bool on)
    {
        if (on)
        {
            _selection.Add(file.Path);
        }
        else
        {
            _selection.Remove(file.Path);
        }
        _results.SelectionChanged();
    }

    /// <summary>Marks every file there is on screen, or takes the mark off them all if it already had
    /// one on each.</summary>
    public void ToggleSelectAll()
    {
        var paths = Visible.Select(file => file.Path).ToList();
        // On an empty view the Contains test is skipped, so the call adds nothing rather than
        // counting as all marked.
        if (paths.Count > 0 && paths.All(_selection.Contains))
        {
            _selection.ExceptWith(paths);
        }
        else
        {
            _selection.UnionWith(paths);
        }
        _results.SelectionChanged();
    }

    /// <summary>What to remove, as it will stand in the confirmation: one line per kind, with its
    /// count and size.</summary>
    IReadOnlyList<CleanupLine> Lines(IEnumerable<LargeFile> files) =>
        [..
            files
                .GroupBy(file => file.Kind)
                .OrderBy(group => group.Key)
                .Select(group => new CleanupLine(group.Key.ToString(), FileKinds.Title(group.Key),
                    group.Count(), group.Sum(file => file.Size)))];

    /// <summary>Sums up what the selection would remove and asks for the confirmation.</summary>
    public async void AskToClean()
    {
        // With nothing selected there is no confirmation to show, so the current phase is kept.
        var picked = Selected;
        if (picked.Count == 0)
        {
            return;
        }
        if (!_services.Gate.Allows(LicenceAction.Clean, AskToClean))
        {
            return;
        }
        _phase.Destination = _services.Destination;
        _phase.Summary = await CleanupFlow.Summary(
            Lines(picked),
            [.. picked.Select(file => new CleanupItem(file.Path, file.Size))],
            _services.Settings.Removal);
        _phase.Show(PainelPhase.Confirm);
    }

    /// <summary>Drops every file bigger than the removal rule allows from the selection, and goes back
    /// to the results.</summary>
    void DeselectTooBig()
    {
        // With no summary there is nothing to drop, but the view still returns to the results.
        foreach (var item in _phase.Summary?.TooBig ?? [])
        {
            _selection.Remove(item.Path);
        }
        _results.SelectionChanged();
        _phase.Show(PainelPhase.Results);
    }

    async void Clean()
    {
        // The selection is read again here because it may have changed while the confirmation was
        // showing.
        var picked = Selected;
        if (picked.Count == 0)
        {
            return;
        }
        var removal = _services.Settings.Removal;
        // Files over the bin's limit that stayed selected were confirmed on the sheet as deleted for
        // good, so the cleaner is told they were acknowledged.
        var tooBig = (_phase.Summary?.TooBig ?? []).Select(item => item.Path).ToHashSet(StringComparer.OrdinalIgnoreCase);

        var progress = new CleaningProgress();
        progress.Start(picked.Count);
        _phase.Cleaning = progress;
        _phase.Show(PainelPhase.Cleaning);

        var clock = Stopwatch.StartNew();
        var report = await _services.MakeCleaner().RemoveAsync(
            [.. picked.Select(file => new CleanupItem(file.Path, file.Size))],
            removal, tooBig,
            step => _ui.TryEnqueue(() => progress.Report(step.Done, step.Current)));
        clock.Stop();

        // Only paths the report lists as removed leave the list and the selection. Files that
        // failed stay on screen, still marked.
        var removed = report.Removed.Select(item => item.Path).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var ledger = _services.Record("large", report, removed.Count);

        // Just what left the disk, by kind — the result names it again, after the progress screen.
        var removedLines = Lines(picked.Where(file => removed.Contains(file.Path)));
        _files = [.. _files.Where(file => !removed.Contains(file.Path))];
        _selection.ExceptWith(removed);
        FiltersChanged();

        _phase.Outcome = new CleanupOutcome(removedLines, report.Bytes, clock.Elapsed, _services.Destination, CleanupFlow.Failures(report), ledger);
        _phase.Show(PainelPhase.Success);
    }

    /// <summary>Goes back to the results, or to the empty state when nothing is left.</summary>
    void Finish() => _phase.Show(_files.Count > 0 ? PainelPhase.Results : PainelPhase.Empty);

    /// <summary>The sizes a file may be required to reach to be listed: 50 MB, 100 MB, 1 GB.</summary>
    public static readonly long[] SizeOptions =
    [
        50 * 1_000 * 1_000,
        100 * 1_000 * 1_000,
        1_000 * 1_000 * 1_000
    ];
}
