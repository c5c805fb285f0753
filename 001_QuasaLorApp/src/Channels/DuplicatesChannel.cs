/*
 * Lets the user pick folders, scans them for duplicate files on a background task, shows the
 * groups found with a per-file selection, and removes the selected copies after a confirmation
 * step. A ModulePhaseView drives the flow through the idle, scanning, results, confirm, cleaning,
 * success and empty phases. Its actions call StartScan, Clean, DeselectTooBig and Finish, and its
 * PhaseChanged handler reports the channel reading and shows or hides the side column. Groups, the
 * case-insensitive path set _selection and _scannedFolders are replaced together when a scan
 * finishes, and Clean trims Groups and _selection after a removal. The side column holds the
 * folder card, which saves the folder list and the dependency toggle to settings, along with the
 * removal destination picker and per-folder rows that show FreedIn totals.
 */
using System.Diagnostics;
using QuasaLor.App.Shell;
using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Disk;
using QuasaLor.Core.Formatting;
using QuasaLor.Core.Localization;
using QuasaLor.Platform.Duplicates;
using QuasaLor.Platform.Files;
using QuasaLor.Painel;
using QuasaLor.Painel.Accessibility;
using QuasaLor.Painel.Components;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.Windows.Storage.Pickers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Path = Microsoft.UI.Xaml.Shapes.Path;

namespace QuasaLor.App.Channels;

internal sealed class DuplicatesChannel : UserControl
{
    /// <summary>
    /// Throttle interval for the frequent scan events, Walked and Hashing with a path: at 66 ms, at
    /// most about fifteen of them reach the screen each second (1000 / 66 ≈ 15).
    /// </summary>
    private const int MillisecondsBetweenUpdates = 66;

    /// <summary>
    /// Captured during construction, so the control must be created on the UI thread; scan and
    /// removal callbacks come back to the UI through this queue with TryEnqueue.
    /// </summary>
    private readonly DispatcherQueue _ui = DispatcherQueue.GetForCurrentThread();
    private readonly AppServices _services;
    private readonly ModulePhaseView _phase;
    private readonly DuplicatesResults _results;
    private readonly FoldersCard _folders;
    private readonly FrameworkElement _side;
    /// <summary>
    /// Paths marked for removal, compared case-insensitively; SetSelected never adds a keeper, but
    /// the whole DefaultSelection of each group is added after a scan.
    /// </summary>
    private readonly HashSet<string> _selection = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Folders that produced the current Groups, empty until a scan completes; this is how the
    /// PhaseChanged handler tells NotScanned from Found, and how FreedIn knows which folders have
    /// no figure yet.
    /// </summary>
    private IReadOnlyList<string> _scannedFolders = [];
    /// <summary>
    /// Set only while a scan runs; the Stop action cancels through it, and the finally block in
    /// StartScan clears it.
    /// </summary>
    private CancellationTokenSource? _scan;

    /// <summary>
    /// Null shows every kind; FilterChanged sets it, and StartScan clears it when a new result has
    /// no group of the chosen kind.
    /// </summary>
    public DuplicateKind? Kind { get; set; }
    public IReadOnlyList<DuplicateGroup> Groups { get; private set; } = [];

    /// <summary>
    /// When a kind is set, each read builds a new filtered list, so repeated reads filter again
    /// each time.
    /// </summary>
    public IReadOnlyList<DuplicateGroup> Visible =>
        Kind is { } kind ? [.. Groups.Where(group => group.Kind == kind)] : Groups;

    /// <summary>
    /// Only groups in the current filter contribute, so files still selected in hidden groups stay
    /// in _selection but are neither summarised nor removed.
    /// </summary>
    public IReadOnlyList<CleanupItem> SelectedItems =>
        [.. Visible.SelectMany(group => group.RemovalItems(_selection))];

    public void SetSelected(DuplicateGroup group, DuplicateFile file, bool on)
    {
        // This method never selects or clears the keeper, so a group cannot lose its kept file
        // through it.
        if (string.Equals(file.Path, group.Keeper.Path, StringComparison.OrdinalIgnoreCase))
            return;                                            // a curadoria nao se tira

        // Adding or removing a path twice has no further effect because _selection is a set; the
        // results view is told to update afterwards.
        if (on) _selection.Add(file.Path); else _selection.Remove(file.Path);
        _results.SelectionChanged();
    }

    /// <summary>
    /// Visible depends on Kind, so the results list must be rebuilt whenever the filter changes.
    /// </summary>
    public void FilterChanged(DuplicateKind? kind) { Kind = kind; _results.Rebuild(); }

    public bool IsSelected(DuplicateFile file) => _selection.Contains(file.Path);
    /// <summary>
    /// In these phases the side column ignores input, and StartScan and Choose return at once.
    /// </summary>
    public bool IsBusy =>
        _phase.Phase is PainelPhase.Scanning or PainelPhase.Confirm or PainelPhase.Cleaning;

    // Quantas copias obvias estao no resultado.
    public int CloneCount => Groups.Sum(group => group.Copies.Count(file => file.IsClone));

    /// <summary>
    /// Ignores the Kind property: a null argument sums ReclaimableBytes over every group. The
    /// PhaseChanged handler and StartScan both call it with null, so the reading and FoundBytes
    /// give the total for all kinds.
    /// </summary>
    public long Reclaimable(DuplicateKind? kind) => Groups
        .Where(group => kind is null || group.Kind == kind)
        .Sum(group => group.ReclaimableBytes);

    public DuplicatesChannel(AppServices services)
    {
        _services = services;
        // _results exists before the phase view because the view receives it. The action lambdas
        // read _phase only when they run, which is why they can refer to the view they are passed
        // into.
        _results = new DuplicatesResults(this);
        _phase = new ModulePhaseView(
            Channel.Duplicates,
            idleMessage: () => L10n.String("duplicates.idle.message"),
            emptyMessage: () => L10n.String("duplicates.empty.message.short"),
            new ModulePhaseActions(StartScan,
                CancelConfirm: () => _phase.Show(PainelPhase.Results),
                Confirm: Clean,
                Done: Finish,
                Stop: () => _scan?.Cancel(),
                EmptyTrash: () => services.Open?.Invoke(Channel.Trash),
                DeselectTooBig: DeselectTooBig),
            _results)
        {
            // Extra text shown with the confirmation step.
            ConfirmNote = () => L10n.String("duplicates.confirm.note"),
        };

        // Built before SideColumn runs, because SideColumn places _folders at the top of its
        // stack.
        _folders = new FoldersCard(this, services);
        _side = SideColumn(services);

        // The phase view fills the first column, and the side column takes only the width it
        // needs.
        Grid layout = new() { ColumnSpacing = 14 };
        layout.ColumnDefinitions.Add(new ColumnDefinition());
        layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(_side, 1);
        layout.Children.Add(_phase);
        layout.Children.Add(_side);
        Content = layout;

        _phase.PhaseChanged += () =>
        {
            var phase = _phase.Phase;
            // Shows Scanning during a scan and NotScanned until any scan has finished. After that
            // it shows Found with the bytes across all kinds, even while a filter is set.
            services.Readings.Report(Channel.Duplicates, phase == PainelPhase.Scanning ? ChannelReading.Scanning
                : _scannedFolders.Count == 0 ? ChannelReading.NotScanned
                : ChannelReading.Found(Reclaimable(null)));

            // The side column is hidden while removing and on the success screen, and it ignores
            // input in every busy phase.
            _side.Visibility = phase is PainelPhase.Cleaning or PainelPhase.Success
                ? Visibility.Collapsed : Visibility.Visible;
            _side.IsHitTestVisible = !IsBusy;
            // The folder rows show FreedIn totals, so they are refreshed on every phase change to
            // follow the latest Groups.
            _folders.Refresh();
        };
    }

    private FrameworkElement SideColumn(AppServices services)
    {
        // Index 0 means Recycle (Trash) and index 1 means Delete; the starting index comes from
        // the saved removal mode.
        SegmentedPicker destination = new(
            () => L10n.String("large.destination"),
            [new SegmentOption(() => CleanupText.Title(CleanDestination.Trash)),
             new SegmentOption(() => CleanupText.Title(CleanDestination.Delete))],
            services.Settings.Removal == RemovalMode.Recycle ? 0 : 1);
        // The user's choice is written through SetRemoval.
        destination.SelectionChanged += index =>
            services.SetRemoval(index == 0 ? RemovalMode.Recycle : RemovalMode.Delete);
        // Changes made elsewhere move the picker, which keeps it in step with settings both ways.
        services.RemovalChanged += () =>
            destination.Show(services.Settings.Removal == RemovalMode.Recycle ? 0 : 1);

        StackPanel destinationCard = new() { Spacing = 8 };
        destinationCard.Children.Add(new MonoLabel(() => L10n.String("large.destination"))
            .Silent());
        destinationCard.Children.Add(destination);

        StackPanel stack = new() { Spacing = 14 };
        stack.Children.Add(_folders);
        stack.Children.Add(_results.ClonesNote);
        // The destination picker sits below the folder card and the clones note.
        stack.Children.Add(new PanelCard(destinationCard,
            padding: new Thickness(20, 14, 20, 14)));

        ScrollViewer scroll = new() { IsTabStop = false, HorizontalScrollMode = ScrollMode.Disabled, Content = stack };
        return new ScaledWidth(scroll, 300);
    }

    // ----- Lancar uma nova pesquisa -------------------------------------

    /// <summary>Quanto se liberta com o que esta no resultado, dentro da pasta.</summary>
    public long? FreedIn(string folder)
    {
        // Returns null for any folder outside the last scan, which the row shows as a dash and
        // reads aloud as not scanned.
        if (!_scannedFolders.Contains(folder, StringComparer.OrdinalIgnoreCase))
            return null;

        // A single trailing backslash stops "C:\Data" from matching "C:\Database\x.bin". A root
        // such as "C:\" trims to "C:" and becomes "C:\" again. The sum counts copies under the
        // folder whether or not they are selected.
        string prefix = folder.TrimEnd('\\') + '\\';
        return Groups.SelectMany(group => group.Copies)
            .Where(file => file.Path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            .Sum(file => file.FreedBytes);
    }

    /// <summary>
    /// Reads the folder list, builds the finder, and runs its Scan on the thread pool while OnEvent
    /// feeds a three-step progress view; then it applies the result on the UI thread.
    /// </summary>
    public async void StartScan()
    {
        IReadOnlyList<string> folders = _folders.Folders;
        // Does nothing with no folders or while another phase is busy, so only one scan runs at a
        // time.
        if (IsBusy || folders.Count == 0) return;

        // Kept so that a cancelled scan goes back to the earlier results if there were any, and
        // otherwise to Idle.
        PainelPhase previous = _phase.Phase;
        using CancellationTokenSource scan = _scan = new CancellationTokenSource();
        CancellationToken cancel = scan.Token;
        // The dependency setting is read here, so a toggle change takes effect on the next scan;
        // files are passed with a minimum size of 1,000,000 bytes.
        DuplicateFinder finder = new(folders, PathGate.ForThisUser(), SystemFacts.Folder(UserFolder.Downloads),
            minimumSize: 1_000_000L,
            includesDependencies: _services.Settings.DuplicatesIncludeDependencies);

        // Steps run in order: size, head, full. The first starts as Running, and each
        // FinishedStage event marks one step Done and starts the next.
        ScanStep[] steps =
        [
            new("size", L10n.String("duplicates.sieve.size"), ScanStepState.Running),
            new("head", L10n.String("duplicates.sieve.head"), ScanStepState.Waiting),
            new("full", L10n.String("duplicates.sieve.full"), ScanStepState.Waiting),
        ];

        // O andamento so e mostrado a cada 66 ms, mesmo que o motor avance mais
        // depressa: os passos que chegam entre duas vezes ficam de fora.
        int files = 0, suspects = 0, walkedFiles = 0;
        // path, files and suspects are changed only inside the queued UI callbacks. walkedFiles
        // and shownAt are touched from the scan side, which is why they use Volatile and
        // Interlocked.
        string? path = null;
        long shownAt = 0;

        // Copies the steps array so the view gets a snapshot that later changes to the steps do
        // not alter.
        void ShowProgress() =>
            _phase.Progress = new ScanProgress([.. steps], files, path);

        ShowProgress();
        _phase.Show(PainelPhase.Scanning);

        // Called by the finder during Scan, possibly off the UI thread, so it handles only the
        // throttle and the walk count directly and queues everything else to the UI.
        void OnEvent(DuplicateScanEvent scanEvent)
        {
            // The walk's count is kept even when the throttle drops its event, so the size step
            // ends on the real total.
            if (scanEvent is DuplicateScanEvent.Walked counted) Volatile.Write(ref walkedFiles, counted.Files);
            // Only these events are throttled; folder, suspect and stage events are always queued,
            // so step changes are never dropped.
            bool frequent = scanEvent is DuplicateScanEvent.Walked
                || scanEvent is DuplicateScanEvent.Hashing { Current: not null };
            if (frequent)
            {
                long now = Environment.TickCount64;
                // Example: with shownAt at 1000 ms, an event at 1040 ms (40 < 66) is dropped,
                // while one at 1070 ms passes and moves shownAt to 1070.
                if (now - Interlocked.Read(ref shownAt) < MillisecondsBetweenUpdates)
                    return;

                Interlocked.Exchange(ref shownAt, now);
            }

            _ui.TryEnqueue(() =>
            {
                // Events that arrive after the phase has left Scanning, through cancellation or
                // completion, are ignored so they cannot overwrite the results.
                if (_phase.Phase != PainelPhase.Scanning) return;

                switch (scanEvent)
                {
                    case DuplicateScanEvent.EnteredFolder entered:
                        path = entered.Folder;
                        break;

                    case DuplicateScanEvent.Walked walked:
                        files = walked.Files;
                        path = walked.Current;
                        break;

                    case DuplicateScanEvent.Suspects found:
                        suspects = found.Count;
                        break;

                    case DuplicateScanEvent.Hashing hashing when hashing.Current is { } current:
                        path = current;
                        break;

                    case DuplicateScanEvent.FinishedStage stage:
                        switch (stage.Stage)
                        {
                            case DuplicateScanStage.Sizing:
                                files = Volatile.Read(ref walkedFiles);
                                // Marks the size step done with the walked-file and suspect
                                // counts, then starts the head step.
                                steps[0] = steps[0] with
                                {
                                    State = ScanStepState.Done,
                                    DoneText = L10n.String("duplicates.sieve.size.done %lld %lld", files, suspects),
                                };
                                steps[1] = steps[1] with { State = ScanStepState.Running };
                                PainelA11y.Announce(this, L10n.String("duplicates.announce.size %lld", suspects), false);
                                break;

                            case DuplicateScanStage.Heads:
                                // The count from the heads stage is shown on the head step and
                                // announced.
                                int heads = stage.Count;
                                steps[1] = steps[1] with
                                {
                                    State = ScanStepState.Done,
                                    DoneText = L10n.String("duplicates.sieve.head.done %lld", heads),
                                };
                                steps[2] = steps[2] with { State = ScanStepState.Running };
                                PainelA11y.Announce(this, L10n.String("duplicates.announce.head %lld", heads), false);
                                break;

                            case DuplicateScanStage.Full:
                                // The count from the full stage is announced as the number of
                                // groups; no step is started after this one.
                                int groups = stage.Count;
                                steps[2] = steps[2] with
                                {
                                    State = ScanStepState.Done,
                                    DoneText = L10n.String("duplicates.sieve.full.done %lld", groups),
                                };
                                PainelA11y.Announce(this, L10n.String("duplicates.announce.full %lld", groups), false);
                                break;
                        }
                        break;
                }

                // Each handled event ends by publishing a fresh snapshot of the steps, the file
                // count and the current path.
                ShowProgress();
            });
        }

        try
        {
            // Passing the token to Task.Run as well means a cancel before the task starts also
            // ends in OperationCanceledException.
            IReadOnlyList<DuplicateGroup> groups = await Task.Run(
                () => finder.Scan(OnEvent, cancel), cancel);

            // Groups, the scanned folders and the selection are replaced together after the await,
            // on the UI thread.
            Groups = groups;
            _scannedFolders = folders;
            _selection.Clear();
            // The new selection is each group's DefaultSelection, and any earlier choices are
            // discarded.
            _selection.UnionWith(groups.SelectMany(group => group.DefaultSelection));
            // Example: with the filter on a kind that the new scan did not find, Kind becomes null
            // and every group is shown.
            if (Kind is { } kind && groups.All(group => group.Kind != kind)) Kind = null;
            _results.Rebuild();
            _phase.FoundBytes = Reclaimable(null);
            // An empty result goes to the Empty phase instead of an empty results list.
            _phase.Show(groups.Count > 0 ? PainelPhase.Results : PainelPhase.Empty);
        }
        catch (OperationCanceledException)
        {
            // Cancellation keeps the earlier Groups and selection, because nothing was assigned
            // before the throw.
            _phase.Show(previous == PainelPhase.Results ? PainelPhase.Results : PainelPhase.Idle);
        }
        finally
        {
            // Cleared before the using declaration disposes the source, so Stop has nothing to
            // cancel once the scan ends.
            _scan = null;
        }
    }

    // ----- Confirmar e remover -------------------------------------------

    private IReadOnlyList<CleanupLine> Lines(
        IEnumerable<DuplicateGroup> groups, IReadOnlySet<string> picked) =>
        [.. groups.Select(group => (
                group.Kind,
                Items: group.RemovalItems(picked)))
            .Where(group => group.Items.Count > 0)
            .GroupBy(group => group.Kind)
            .OrderBy(group => group.Key)
            .Select(group => new CleanupLine(
                group.Key.ToString(),
                DuplicateKindTitles.Title(group.Key),
                group.Sum(item => item.Items.Count),
                group.Sum(item => item.Items.TotalSize())))];

    /// <summary>
    /// Builds the confirmation summary from Visible and _selection. Lines groups the removal items
    /// by kind, leaves out kinds with nothing to remove, sorts by kind, and gives a count and total
    /// size for each.
    /// </summary>
    public async void AskToClean()
    {
        IReadOnlyList<CleanupItem> items = SelectedItems;
        // Nothing is selected in the visible groups, so there is nothing to confirm.
        if (items.Count == 0) return;
        // When the gate refuses, the confirmation phase is not shown.
        if (!_services.Gate.Allows(LicenceAction.Clean, AskToClean)) return;

        _phase.Destination = _services.Destination;
        _phase.Summary = await CleanupFlow.Summary(Lines(Visible, _selection), items, _services.Settings.Removal);
        _phase.Show(PainelPhase.Confirm);
    }

    // Os ficheiros grandes saem da selecao; o resto fica.
    private void DeselectTooBig()
    {
        // Removes only the paths listed as TooBig in the current summary; with no summary, nothing
        // changes and the view goes back to Results.
        foreach (WarnedItem item in _phase.Summary?.TooBig ?? [])
            _selection.Remove(item.Path);

        _results.SelectionChanged();
        _phase.Show(PainelPhase.Results);
    }

    private async void Clean()
    {
        // Se o original sumiu entre a pesquisa e a limpeza, o grupo fica de fora.
        List<DuplicateGroup> groups = await Task.Run(() =>
            Visible.Where(group => File.Exists(@"\\?\" + group.Keeper.Path)).ToList());

        // Items come only from groups whose keeper still exists; the existence check uses the
        // "\\?\" extended-length prefix so long paths can be tested.
        List<CleanupItem> items = [.. groups.SelectMany(group => group.RemovalItems(_selection))];
        // If every selected group lost its keeper, the view goes back to Results without removing
        // anything.
        if (items.Count == 0) { _phase.Show(PainelPhase.Results); return; }

        RemovalMode mode = _services.Settings.Removal;
        // Paths the summary warned about as too big are passed as already acknowledged, so the
        // cleaner receives the user's consent for them.
        HashSet<string> oversized = (_phase.Summary?.TooBig ?? []).Select(item => item.Path)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        CleaningProgress progress = new();
        // Progress starts from the item count, and the cleaner's step callbacks are queued onto
        // the UI thread.
        progress.Start(items.Count);
        _phase.Cleaning = progress;
        _phase.Show(PainelPhase.Cleaning);

        Stopwatch clock = Stopwatch.StartNew();
        RemovalReport report = await _services.MakeCleaner().RemoveAsync(items, mode,
            acknowledgedForGood: oversized,
            progress: step => _ui.TryEnqueue(() => progress.Report(step.Done, step.Current)));
        clock.Stop();

        // Only paths the report lists as removed count from here on; files that failed stay in
        // Groups and in the selection.
        HashSet<string> removed = report.Removed.Select(item => item.Path)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        LedgerReading ledger = _services.Record("duplicates", report, removed.Count);
        // The success lines are built from the surviving groups and the removed set, so they
        // describe what actually went, not what was asked for.
        IReadOnlyList<CleanupLine> cleaned = Lines(groups, removed);

        // Prunes all groups, not just the visible ones. Example: a group that had a keeper and one
        // copy, with the copy removed, keeps one file and is dropped for having fewer than two.
        Groups = [.. Groups
            .Select(group => group with { Files = [.. group.Files.Where(file => !removed.Contains(file.Path))] })
            .Where(group => group.Files.Count > 1)];

        // Removed paths leave the selection, and files that failed stay selected.
        _selection.ExceptWith(removed);
        _results.Rebuild();
        // The outcome carries the lines, the freed bytes, the elapsed time, the destination, the
        // failures and the record reading for the success screen.
        _phase.Outcome = new CleanupOutcome(cleaned, report.Bytes, clock.Elapsed,
            _services.Destination, CleanupFlow.Failures(report), ledger);
        _phase.Show(PainelPhase.Success);
    }

    /// <summary>
    /// After success, shows the pruned groups, or Empty when none are left.
    /// </summary>
    private void Finish() => _phase.Show(Groups.Count > 0 ? PainelPhase.Results : PainelPhase.Empty);

    // ----- Onde se busca ---------------------------------------------------

    private sealed class FoldersCard : PainelView
    {
        private readonly DuplicatesChannel _channel;
        private readonly AppServices _services;
        public IReadOnlyList<string> Folders { get; private set; }
        private readonly StackPanel _rows = new() { Spacing = 8 };
        private readonly PainelText _none = new(() => L10n.String("duplicates.folders.none"), 13);
        private readonly PainelText _dependenciesNote;
        private readonly PainelToggle _dependencies;

        public FoldersCard(DuplicatesChannel channel, AppServices services)
        {
            _channel = channel;
            _services = services;
            // Uses a copy of the saved folders if there are any, and otherwise the default
            // folders; the defaults are not saved until the list is changed.
            Folders = services.Settings.DuplicateFolders is { } stored ? [.. stored] : SystemFacts.DefaultDuplicateFolders();

            _dependencies = new PainelToggle(
                () => L10n.String("duplicates.folders.dependencies"),
                services.Settings.DuplicatesIncludeDependencies);
            _dependenciesNote = new PainelText(
                () => L10n.String(_dependencies.IsOn
                    ? "duplicates.folders.dependencies.on" : "duplicates.folders.dependencies.off"),
                12, MonoTone.Muted);
            // Each toggle saves the setting at once and refreshes the note text that depends on
            // it.
            _dependencies.Changed += on =>
            {
                services.Settings.DuplicatesIncludeDependencies = on;
                services.SaveSettings();
                _dependenciesNote.Refresh();
            };

            StackPanel stack = new() { Spacing = 10 };
            stack.Children.Add(new MonoLabel(() => L10n.String("duplicates.folders"),
                MonoTone.Muted, 11, 0.16, false, true));
            stack.Children.Add(_none);
            stack.Children.Add(_rows);

            stack.Children.Add(new PainelButton(
                () => L10n.String("duplicates.folders.add"),
                Choose));
            // Um disco inteiro tambem pode entrar, como qualquer outra pasta.
            stack.Children.Add(new PainelButton(() => L10n.String("disks.picker.label"),
                () => DiskPicker.Present(null, root =>
                {
                    // A disk root is added only when it is not already present, using the same
                    // case-insensitive check as Choose.
                    if (!Folders.Contains(root, StringComparer.OrdinalIgnoreCase))
                        Save([.. Folders, root]);
                }))
            { Spoken = () => L10n.String("disks.picker.title") });
            stack.Children.Add(_dependencies);
            stack.Children.Add(_dependenciesNote);
            stack.Children.Add(new PainelText(() => L10n.String("duplicates.folders.note"), 12, MonoTone.Muted));

            Content = new PanelCard(stack, padding: new Thickness(20, 16, 20, 16));
            AutomationProperties.SetName(this, L10n.String("duplicates.folders"));
            Build();
        }

        private async void Choose()
        {
            // The folder list is left alone while a scan, confirmation or removal is in progress.
            if (_channel.IsBusy) return;

            PickFolderResult? result = await new FolderPicker(_services.WindowId).PickSingleFolderAsync();
            // A null result means the picker was closed without a folder.
            if (result is null) return;

            // As pastas de rede nao entram.
            if (result.Path.StartsWith(@"\\", StringComparison.Ordinal))
            { QuasaLor.Painel.Components.PainelDialog.Present(() => QuasaLor.Core.Localization.L10n.String("windows.lens.choose.localOnly.title"),
                  () => QuasaLor.Core.Localization.L10n.String("windows.lens.choose.localOnly.message"),
                  () => QuasaLor.Core.Localization.L10n.Painel("success.done"), () => {});
              return; }

            // A folder already in the list, ignoring case, is not added twice.
            if (Folders.Contains(result.Path, StringComparer.OrdinalIgnoreCase)) return;

            List<string> next = new(Folders.Count + 1);
            next.AddRange(Folders);
            next.Add(result.Path);
            Save(next);
        }

        /// <summary>
        /// Replaces the list, writes it to settings, saves them and rebuilds the rows; every change
        /// to the list goes through here.
        /// </summary>
        private void Save(List<string> folders)
        {
            Folders = folders;
            _services.Settings.DuplicateFolders = folders;
            _services.SaveSettings();
            Build();
        }

        private void Build()
        {
            _rows.Children.Clear();
            foreach (string folder in Folders)
            {
                _rows.Children.Add(new FolderRow(_channel, folder,
                    remove: () => Save([.. Folders.Where(other => other != folder)])));
            }
            // The "none" text shows only when the list is empty.
            _none.Visibility = Folders.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Refreshes the existing rows without rebuilding them, so their freed-bytes values follow
        /// the latest scan.
        /// </summary>
        public override void Refresh()
        {
            foreach (FolderRow row in _rows.Children.OfType<FolderRow>())
                row.Refresh();
        }
    }

    private sealed class FolderRow : PainelView
    {
        private readonly DuplicatesChannel _channel;
        private readonly string _folder;
        private readonly MiddleTrimmedText _title = new();
        private readonly PainelText _value;

        public FolderRow(DuplicatesChannel channel, string folder, Action remove)
        {
            _channel = channel;
            _folder = folder;

            // A friendly name for a known user folder, or otherwise the path itself; it is used
            // both on screen and in spoken text.
            string name = Title(folder);
            _title.Text = name;
            // The value is read again on each Refresh, showing formatted bytes for a scanned
            // folder and a dash otherwise.
            _value = new PainelText(
                () => channel.FreedIn(folder) is { } freed ? new ByteDisplay(freed).Formatted : "—",
                12, MonoTone.Muted, PainelFonts.Mono, null, false);
            _value.Silent();

            SpokenRow row = SpokenRow.Make(_title, () => name, AutomationControlType.Text,
                () => channel.FreedIn(folder) is { } freed
                    ? L10n.String("duplicates.folders.frees %@", new ByteDisplay(freed).Spoken)
                    : L10n.String("duplicates.folders.notScanned"));
            RemoveKey removeKey = new(() => L10n.String("duplicates.folders.remove %@", name), remove);

            // The name column stretches, and the value and remove key take only the width they
            // need.
            Grid inner = new() { ColumnSpacing = 10 };
            inner.ColumnDefinitions.Add(new ColumnDefinition());
            inner.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            inner.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Grid.SetColumn(_value, 1);
            Grid.SetColumn(removeKey, 2);
            _value.VerticalAlignment = VerticalAlignment.Center;
            row.VerticalAlignment = VerticalAlignment.Center;

            inner.Children.Add(row);
            inner.Children.Add(_value);
            inner.Children.Add(removeKey);
            Content = inner;
            // The tooltip always gives the full path, even when the title is a friendly name.
            ToolTipService.SetToolTip(this, folder);
            Refresh();
        }

        // O nome certo para uma das pastas base - <c>Downloads</c> diz melhor
        // que o caminho por extenso - e o proprio caminho para todas as outras.
        private static string Title(string folder)
        {
            // Compares the folder with six known user folders, ignoring case; the first match
            // returns its localized name.
            foreach ((UserFolder known, string key) in new (UserFolder, string)[]
            {
                (UserFolder.Downloads, "duplicates.folder.downloads"),
                (UserFolder.Documents, "duplicates.folder.documents"),
                (UserFolder.Desktop, "duplicates.folder.desktop"),
                (UserFolder.Music, "duplicates.folder.music"),
                (UserFolder.Pictures, "duplicates.folder.pictures"),
                (UserFolder.Videos, "duplicates.folder.movies"),
            })
            {
                if (string.Equals(SystemFacts.Folder(known), folder, StringComparison.OrdinalIgnoreCase))
                    return L10n.String(key);
            }
            return folder;
        }

        /// <summary>
        /// Sets the title font and colour on every refresh, then updates the value text.
        /// </summary>
        public override void Refresh()
        {
            PainelFonts.Set(_title.Inner, PainelFonts.Inter, 14);
            _title.Inner.Foreground = PainelBrushes.Brush(P.Text);
            _value.Refresh();
        }
    }

    private sealed class RemoveKey : Pressable
    {
        private readonly Func<string> _title;
        private readonly Action _action;
        /// <summary>
        /// The close icon is drawn at size 10 with a 1.8 stroke, and its colour is set in Refresh.
        /// </summary>
        private readonly Path _icon = PainelIcons.Make(PainelIcon.Close, 10, 1.8);

        public RemoveKey(Func<string> title, Action action) : base(activates: true)
        {
            _title = title;
            _action = action;

            Content = new Border
            {
                Background = PainelBrushes.Brush(Colors.Transparent),
                Child = PainelA11y.Decoration(_icon),
            };
            Refresh();
        }

        /// <summary>
        /// A press and the automation Invoke both run the same remove action.
        /// </summary>
        protected override void Activate() => _action();

        public override void Refresh()
        {
            // The size and the hover-dependent stroke are recalculated on each refresh, so the key
            // follows scale and hover changes.
            Width = Height = PainelContext.Metric(24);
            _icon.Stroke = PainelBrushes.Brush(Hovered ? P.Text : P.Muted);
            ToolTipService.SetToolTip(this, _title());
            RefreshFocus(6);
        }

        /// <summary>
        /// Exposed to assistive technology as a button named by the same title as the tooltip.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer() => new PainelPeer(
            this, "RemoveKey", AutomationControlType.Button, _title) { Invoke = Activate };
    }

}
