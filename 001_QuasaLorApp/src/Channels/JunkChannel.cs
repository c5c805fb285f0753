using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using QuasaLor.App.Shell;
using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Localization;
using QuasaLor.Painel;
using QuasaLor.Painel.Components;
using QuasaLor.Platform.Files;
using QuasaLor.Platform.Git;
using QuasaLor.Platform.Junk;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace QuasaLor.App.Channels;

/// <summary>
/// What an assistant left behind — the shared channel, its own scan.
/// </summary>
sealed class JunkChannel : UserControl
{
    readonly AppServices _services;
    readonly ModulePhaseView _phase;
    readonly JunkResults _results;
    readonly DispatcherQueue _ui = DispatcherQueue.GetForCurrentThread();

    readonly HashSet<string> _selection =
        new(StringComparer.OrdinalIgnoreCase);

    IReadOnlyList<JunkGroup> _groups = Array.Empty<JunkGroup>();
    IReadOnlyList<KeptWorktree> _kept = Array.Empty<KeptWorktree>();
    CancellationTokenSource? _scan;

    /// Whether visiting the channel should scan on its own.
    bool _visited;

    /// Raised when a reading or the shown phase has moved — the shell
    /// reads both to show one reading and to ask before leaving.
    public event Action? Changed;

    /// Whether the channel is scanning — the shell keeps the assistant
    /// from leaving while it is.
    public bool IsScanning => _phase.Phase == PainelPhase.Scanning;

    public bool IsBusy =>
        _phase.Phase is PainelPhase.Scanning or PainelPhase.Confirm or
            PainelPhase.Cleaning or PainelPhase.Success;

    /// Whether the channel has scanned since it opened — until it has,
    /// the reading shows no figure rather than zero.
    public bool HasScanned { get; private set; }

    /// What the last scan found, before anything was cleaned.
    public long FoundBytes =>
        HasScanned && !IsScanning ? AllItems.TotalSize() : 0;

    public DateTime ScannedAt { get; private set; }

    /// How far the scan has got — `(0, 0)` until it has started.
    public int StepsDone { get; private set; }
    public int StepsTotal { get; private set; }

    public JunkChannel(AppServices services)
    {
        _services = services;
        _results = new JunkResults(services, this);

        _phase = new ModulePhaseView(
            Channel.Junk,
            () => L10n.String("junk.idle.message"),
            () => L10n.String("junk.empty.message"),
            new ModulePhaseActions(
                StartScan,
                () => _phase.Show(PainelPhase.Results),
                Clean,
                Finish,
                () => _scan?.Cancel(),
                () => services.Open?.Invoke(Channel.Trash),
                DeselectTooBig,
                null),
            _results)
        {
            ConfirmNote = ConfirmNote,
        };
        Content = _phase;

        _phase.PhaseChanged += () =>
        {
            services.Readings.Report(Channel.Junk, IsScanning
                ? ChannelReading.Scanning
                : HasScanned
                    ? ChannelReading.Found(AllItems.TotalSize())
                    : ChannelReading.NotScanned);
            Changed?.Invoke();
        };

        Loaded += (_, _) =>
        {
            if (_visited) return;
            _visited = true;
            StartScan();
        };
    }

    /// What the last scan found.
    public IReadOnlyList<JunkGroup> Groups => _groups;
    public IReadOnlyList<KeptWorktree> Kept => _kept;

    public bool IsSelected(CleanupItem item) => _selection.Contains(item.Path);

    public IEnumerable<CleanupItem> AllItems => _groups.SelectMany(group => group.Items);

    public List<CleanupItem> SelectedItems => AllItems.Where(IsSelected).ToList();

    string ConfirmNote()
    {
        var items = SelectedItems;
        if (items.Any(item => item.ElevatedAction != null))
            return L10n.Core("windows.junk.confirm.note.system");
        return L10n.String(items.Any(item => item.WorktreeOf != null)
            ? "junk.confirm.note.worktrees"
            : "junk.confirm.note");
    }

    // MARK: - Scan.

    /// Begins a scan unless one is already running.
    public async void StartScan() => await ScanAsync();

    /// Goes through the rules one by one, showing each step as it runs.
    /// A cancelled scan goes back to what was shown before.
    public async Task ScanAsync()
    {
        // A second call while scanning, confirming or cleaning does nothing; a scan from Findings,
        // Empty, Done or Idle starts over.
        if (_phase.Phase is PainelPhase.Scanning or PainelPhase.Confirm or
            PainelPhase.Cleaning) return;

        _visited = true;
        var previous = _phase.Phase;
        // Kept in a local as well as the field: the finally clears _scan, and the local still lets
        // this scan dispose its own source.
        var scan = _scan = new CancellationTokenSource();
        var cancel = scan.Token;
        try
        {
            // The system-items rule is appended last, so its step is always the final one on the
            // progress list.
            var rules = JunkRules.Defaults().Append(JunkRules.SystemItems()).ToList();
            var steps = rules.Select(rule => new ScanStep(
                    rule.Id, rule.Title, ScanStepState.Waiting, 0, null))
                .ToArray();
            var itemCount = 0;

            void Show(string? path)
            {
                // Passes a copy of the steps, so later edits to the array don't change a progress
                // value already shown.
                _phase.Progress = new ScanProgress(steps.ToArray(), itemCount, path);
                StepsDone = steps.Count(step => step.State == ScanStepState.Done);
                StepsTotal = steps.Length;
                Changed?.Invoke();
            }
            Show(null);
            _phase.Show(PainelPhase.Scanning);

            var found = new List<JunkGroup>();
            IReadOnlyList<KeptWorktree> kept = Array.Empty<KeptWorktree>();
            var scanner = JunkScanner.ForThisUser();
            try
            {
                for (var i = 0; i < rules.Count; i++)
                {
                    var rule = rules[i];
                    // Steps are records replaced with `with`; the array slot must be reassigned
                    // for the change to show.
                    steps[i] = steps[i] with { State = ScanStepState.Running };
                    Show(FolderOf(rule));
                    // The same token goes to Task.Run and to the scan, so cancelling stops a rule
                    // both before it starts and while it runs.
                    var group = await Task.Run(
                        () => rule.Id == "system-items"
                            ? SystemJunk.Scan(SystemFacts.Context().Windows, cancel)
                            : scanner.Scan(rule, cancel),
                        cancel);
                    // Worktrees are scanned only with the ai-tools rule; their offered items join
                    // that group, and the rest are kept for display rather than offered.
                    if (rule.Id == "ai-tools")
                    {
                        var worktrees = await Task.Run(
                            () => WorktreeScanner.ForThisUser().Scan(cancel), cancel);
                        group = group.Adding(worktrees.Offered);
                        kept = worktrees.Kept;
                    }
                    found.Add(group);
                    itemCount += group.Items.Count;
                    steps[i] = steps[i] with
                    {
                        State = ScanStepState.Done,
                        Bytes = group.TotalSize,
                    };
                    Show(null);
                }
            }
            catch (OperationCanceledException)
            {
                // A cancelled scan leaves _groups and the selection untouched, so returning to
                // Findings shows the previous results; any other earlier phase goes back to Idle.
                _phase.Show(previous == PainelPhase.Results
                    ? PainelPhase.Results
                    : PainelPhase.Idle);
                return;
            }
            finally { _scan = null; }

            _groups = found;
            _kept = kept;
            HasScanned = true;
            ScannedAt = DateTime.UtcNow;
            // Selection restarts from each item's default, so choices from an earlier scan never
            // carry over to new results.
            _selection.Clear();
            foreach (var item in AllItems.Where(item => item.SelectedByDefault))
                _selection.Add(item.Path);
            _results.Rebuild();
            ShowFindings();
        }
        finally { scan.Dispose(); }
    }

    /// The folder a rule's first source looks in, for the progress line.
    static string? FolderOf(JunkRule rule)
    {
        var source = rule.Sources.FirstOrDefault();
        return source switch
        {
            JunkSource.Contents contents => Display(contents.Folder),
            JunkSource.WholeFolder whole => Display(whole.Folder),
            JunkSource.Files files => Display(files.Folder),
            JunkSource.AppFolder app => Display(app.Folder),
            JunkSource.PerProfile profile => Display(profile.Parent),
            _ => null,
        };
    }

    static string? Display(FolderRef folder)
    {
        var root = SystemFacts.Root(folder.Root);
        return root == null ? null : Path.Combine(root, folder.Relative);
    }

    /// Puts what a scan found on screen — or the all-clear.
    void ShowFindings()
    {
        _phase.FoundBytes = AllItems.TotalSize();
        _phase.Show(AllItems.Any() ? PainelPhase.Results : PainelPhase.Empty);
    }

    // MARK: - The selection — it outlives rebuilds, so the summary confirms
    // exactly what was picked.

    public void SetSelected(CleanupItem item, bool on)
    {
        if (on) _selection.Add(item.Path); else _selection.Remove(item.Path);
        _results.SelectionChanged();
    }

    /// Selects what in a group may be picked in bulk, or clears the
    /// whole group.
    public void SetSelected(JunkGroup group, bool on)
    {
        // Selecting adds only the bulk-selectable items, but clearing removes every item in the
        // group, including ones picked by hand.
        if (on) _selection.UnionWith(group.BulkSelectable.Select(item => item.Path));
        else _selection.ExceptWith(group.Items.Select(item => item.Path));
        _results.SelectionChanged();
    }

    /// Every group with the items the user kept, ready to plan from.
    IReadOnlyList<CleanupLine> PickedLines() =>
        CleanupFlow.Lines(
            _groups.Select(group => (group.Id, group.Rule.Title, group.Items)),
            IsSelected);

    // MARK: - Cleaning.

    /// Opens the summary for the selection — the one place a personal
    /// removal is confirmed.
    public async void AskToClean()
    {
        var items = SelectedItems;
        if (items.Count == 0) return;
        // The gate is handed this method so it can call back once the licence allows, and the
        // summary opens then.
        if (!_services.Gate.Allows(LicenceAction.Clean, AskToClean)) return;

        _phase.Destination = _services.Destination;
        _phase.Summary = await CleanupFlow.Summary(
            PickedLines(), items, _services.Settings.Removal);
        _phase.Show(PainelPhase.Confirm);
    }

    /// Skips what the summary flagged too big to move by default.
    void DeselectTooBig()
    {
        // With no summary yet, there is nothing to deselect and the list is only rebuilt.
        foreach (var item in _phase.Summary?.TooBig ?? Array.Empty<WarnedItem>())
            _selection.Remove(item.Path);
        _results.Rebuild();
        _phase.Show(PainelPhase.Results);
    }

    /// Removes the selection, reporting as it goes. Whatever fails is
    /// said out afterwards with its reason; whatever was removed leaves
    /// the lists.
    async void Clean()
    {
        var items = SelectedItems;
        if (items.Count == 0) return;

        var mode = _services.Settings.Removal;
        // Paths the summary flagged too big go to the cleanup run, compared case-insensitively
        // like the selection.
        var tooBig = (_phase.Summary?.TooBig ?? Array.Empty<WarnedItem>())
            .Select(item => item.Path).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var progress = new CleaningProgress();
        progress.Start(items.Count);
        _phase.Cleaning = progress;
        _phase.Show(PainelPhase.Cleaning);

        var clock = System.Diagnostics.Stopwatch.StartNew();
        var report = await _services.MakeJunkCleanup().RunAsync(
            items, mode, tooBig,
            step => _ui.TryEnqueue(() => progress.Report(step.Done, step.Current)));
        clock.Stop();

        // Matching is by path, case-insensitively, so the lists shrink only by what the report
        // says was removed; failed items stay listed and selected.
        var removed = report.Removed.Select(item => item.Path)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Builds one line per group that lost at least one item, with its removed count and the
        // bytes freed from it.
        var lines = _groups
            .Select(group => (group.Id, group.Rule.Title,
                Items: group.Items.Where(item => removed.Contains(item.Path)).ToList()))
            .Where(group => group.Items.Count > 0)
            .Select(group => new CleanupLine(group.Id, group.Title, group.Items.Count,
                report.Removed.Where(item => group.Items.Any(gone => gone.Path == item.Path))
                    .Sum(item => item.Bytes)))
            .ToList();
        // The count recorded is of distinct removed paths, not of report entries.
        var record = _services.Record("junk", report, removed.Count);

        _groups = _groups
            .Select(group => group.Removing(removed))
            .ToList();
        // Removed paths leave the selection, so a second clean never asks for them again.
        _selection.ExceptWith(removed);
        _results.Rebuild();
        _phase.Outcome = new CleanupOutcome(
            lines, report.Bytes, clock.Elapsed, _services.Destination,
            CleanupFlow.Failures(report), record);
        _phase.Show(PainelPhase.Success);
    }

    /// <summary>
    /// After a clean, what remains decides between Findings and the all-clear.
    /// </summary>
    void Finish() => _phase.Show(AllItems.Any() ? PainelPhase.Results : PainelPhase.Empty);
}
