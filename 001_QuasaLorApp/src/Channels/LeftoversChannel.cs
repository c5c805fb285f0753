/*
 * Finds folders that uninstalled apps left behind, lets the user pick them and removes the picked
 * ones. ScanAsync reads the installed-app inventory on a worker thread and hands it to a scanner
 * that returns groups of orphan folders, which are stored in Groups. The selection is a
 * case-insensitive set of paths shared by IsSelected, SetSelected, Toggle and the cleaning steps.
 * A ModulePhaseView moves the screen through its phases, and every phase change reports the
 * channel's reading to the shell. Clean runs from the confirm screen and takes its too-big list
 * from the summary that AskToClean left on the phase view.
 */
using QuasaLor.App.Shell;
using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Localization;
using QuasaLor.Painel;
using QuasaLor.Painel.Components;
using QuasaLor.Platform.Apps;
using QuasaLor.Platform.Files;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;


namespace QuasaLor.App.Channels;

/// <summary>
/// Resíduos órfãos: o que um app deixou para trás depois de desinstalado. Compara o que está
/// instalado com as pastas que sobraram.
/// </summary>
sealed class LeftoversChannel : UserControl
{
    /// <summary>
    /// Captured on the constructing thread, so callbacks from the worker thread post through it and
    /// change the counter, steps and progress only there.
    /// </summary>
    private readonly DispatcherQueue _ui = DispatcherQueue.GetForCurrentThread();
    private readonly AppServices _services;
    private readonly ModulePhaseView _phase;
    private readonly LeftoversResults _results;

    /// <summary>O que foi encontrado na última busca.</summary>
    public IReadOnlyList<LeftoverGroup> Groups { get; private set; } = [];
    /// <summary>
    /// Exists only while a scan runs, so Stop can cancel it. It is cleared in the inner finally
    /// once the task ends.
    /// </summary>
    private CancellationTokenSource? _scan;
    /// <summary>
    /// Set by ScanAsync, so the Loaded handler starts a scan only the first time the control loads,
    /// even if Loaded fires again later.
    /// </summary>
    private bool _visited;

    /// <summary>Avisa a cada troca de fase, para a casca repintar de fora.</summary>
    public event Action? Changed;

    /// <summary>
    /// Holds paths rather than items, compared ignoring case, so two items for the same folder with
    /// different casing count as one.
    /// </summary>
    private readonly HashSet<string> _selection = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>O que ainda está na mão do usuário neste canal — o tamanho aguardando decisão.</summary>
    public long FoundBytes => HasScanned && !IsScanning ? CleanupItems.TotalSize(AllItems) : 0;

    public bool IsScanning => _phase.Phase == PainelPhase.Scanning;
    /// <summary>
    /// Success counts as busy because the outcome stays on screen until Done is pressed.
    /// </summary>
    public bool IsBusy => _phase.Phase is PainelPhase.Scanning or PainelPhase.Confirm or PainelPhase.Cleaning or PainelPhase.Success;
    public bool HasScanned { get; private set; }

    public IEnumerable<CleanupItem> AllItems => Groups.SelectMany(group => group.Items);
    public List<CleanupItem> SelectedItems => AllItems.Where(IsSelected).ToList();

    public bool IsSelected(CleanupItem item) => _selection.Contains(item.Path);

    public LeftoversChannel(AppServices services)
    {
        _services = services;
        _results = new LeftoversResults(this);
        // EmptyTrash asks the shell, through the optional Open callback, to switch to the Trash
        // channel.
        _phase = new ModulePhaseView(
            Channel.Leftovers,
            idleMessage: () => L10n.String("leftovers.idle.message"),
            emptyMessage: () => L10n.String("leftovers.empty.message"),
            new ModulePhaseActions(
                Scan: StartScan,
                CancelConfirm: () => _phase.Show(PainelPhase.Results),
                Confirm: Clean,
                Done: Finish,
                Stop: () => _scan?.Cancel(),
                EmptyTrash: () => services.Open?.Invoke(Channel.Trash)),
            _results)
        {
            ConfirmNote = () => L10n.String("leftovers.confirm.note"),
        };

        Content = _phase;

        // For example, after a scan that left two folders of 5 MB each, the reading is Found(10
        // MB). During a scan it is Scanning, and before any scan it is NotScanned.
        _phase.PhaseChanged += () =>
        {
            // O que falta limpar avisa à casca a cada troca de fase.
            services.Readings.Report(Channel.Leftovers,
                IsScanning ? ChannelReading.Scanning :
                HasScanned ? ChannelReading.Found(CleanupItems.TotalSize(AllItems)) :
                ChannelReading.NotScanned);
            Changed?.Invoke();
        };

        // Só na primeira visita.
        Loaded += (_, _) =>
        {
            if (_visited)
                return;
            StartScan();
        };
    }

    public async void StartScan() => await ScanAsync();

    public async Task ScanAsync()
    {
        // Starting again is ignored while scanning, confirming or cleaning. Idle, Results, Empty
        // and Success allow a rescan.
        if (_phase.Phase is PainelPhase.Scanning or PainelPhase.Confirm or PainelPhase.Cleaning)
            return;
        _visited = true;
        // Remembered so that a cancelled scan returns to Results only if results were showing
        // before it started, and to Idle otherwise.
        var previous = _phase.Phase;
        // A local copy is needed because _scan is nulled in the inner finally, while the outer
        // finally still has to dispose this source.
        var scan = _scan = new CancellationTokenSource();
        try
        {
            var steps = new[]
            {
                new ScanStep("apps", L10n.String("apps.step.apps"), ScanStepState.Running),
                new ScanStep("appdata", L10n.String("leftovers.step.library")),
            };
            var count = 0;
            // Copies the steps on each report, so the view gets a snapshot and not the array that
            // the lambdas replace entries in.
            void ReportProgress(string? path) => _phase.Progress = new ScanProgress([.. steps], count, path);
            ReportProgress(null);
            _phase.Show(PainelPhase.Scanning);

            IReadOnlyList<LeftoverGroup> found;
            try
            {
                found = await Task.Run(() =>
                {
                    // Inventário sem tamanho.
                    var installed = AppInventory.ReadWithoutSizes();
                    // Runs on the UI thread: marks the inventory step done and the library step
                    // running.
                    _ui.TryEnqueue(() => { steps[0] = steps[0] with { State = ScanStepState.Done }; steps[1] = steps[1] with { State = ScanStepState.Running }; ReportProgress(null); });
                    // Cada pasta órfã encontrada avança o contador da etapa.
                    return new LeftoverScanner(PathGate.ForThisUser(), LeftoverRoots.ForThisUser()).FindOrphans(installed, folder => _ui.TryEnqueue(() =>
                    {
                        // Drops posts that arrive after a cancel or after the phase has left
                        // Scanning, so the counter stops moving.
                        if (!IsScanning)
                            return;
                        count++;
                        ReportProgress(folder);
                    }), scan.Token);
                }, scan.Token);
            }
            catch (OperationCanceledException)
            {
                _phase.Show(previous == PainelPhase.Results ? PainelPhase.Results : PainelPhase.Idle);
                return;
            }
            finally { _scan = null; }

            Groups = found;
            HasScanned = true;
            // Every fresh result starts with nothing selected.
            _selection.Clear();
            _results.Rebuild();

            _phase.FoundBytes = CleanupItems.TotalSize(AllItems);
            _phase.Show(found.Count > 0 ? PainelPhase.Results : PainelPhase.Empty);
        }
        finally { scan?.Dispose(); }
    }

    /// <summary>
    /// Liga ou desliga uma pasta.
    /// </summary>
    public void SetSelected(CleanupItem item, bool on)
    {
        if (on) _selection.Add(item.Path);
        else _selection.Remove(item.Path);
        _results.SelectionChanged();
    }

    public void Toggle(LeftoverGroup group)
    {
        var anySelected = group.Items.Any(IsSelected);
        foreach (var item in group.Items)
        {
            if (anySelected) _selection.Remove(item.Path);
            else _selection.Add(item.Path);
        }
        _results.SelectionChanged();
    }

    private IReadOnlyList<CleanupLine> Lines() => CleanupFlow.Lines(
        Groups.Select(group => (group.Id, group.Title, group.Items)), IsSelected);

    public async void AskToClean()
    {
        var items = SelectedItems;
        if (items.Count == 0) return;
        // When the gate refuses, no summary or confirm screen is shown.
        if (!_services.Gate.Allows(LicenceAction.Clean, AskToClean)) return;
        _phase.Destination = _services.Destination;
        _phase.Summary = await CleanupFlow.Summary(Lines(), items, _services.Settings.Removal);
        _phase.Show(PainelPhase.Confirm);
    }

    private async void Clean()
    {
        var items = SelectedItems;
        if (items.Count == 0) return;
        var removal = _services.Settings.Removal;
        // Paths the confirm summary flagged as too big are passed on to the cleaner. The set is
        // empty when there is no summary.
        var tooBig = (_phase.Summary?.TooBig ?? Array.Empty<WarnedItem>()).Select(item => item.Path).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var progress = new CleaningProgress();
        progress.Start(items.Count);
        _phase.Cleaning = progress;
        _phase.Show(PainelPhase.Cleaning);
        var clock = System.Diagnostics.Stopwatch.StartNew();
        // Progress steps are posted through the dispatcher queue before they touch the progress
        // object.
        var report = await _services.MakeCleaner().RemoveAsync(items, removal,
            tooBig,
            step => _ui.TryEnqueue(() => progress.Report(step.Done, step.Current)));
        clock.Stop();
        var removed = report.Removed.Select(item => item.Path).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var reading = _services.Record("leftovers", report, removed.Count);
        // Built before Groups is pruned, marking removed items as selected, so the outcome lists
        // exactly what was deleted.
        var lines = CleanupFlow.Lines(Groups.Select(group => (group.Id, group.Title, group.Items)),
            item => removed.Contains(item.Path));
        // Removed items leave their groups, and groups left empty disappear. A group of 3 folders
        // with 2 removed keeps 1 folder.
        Groups = Groups
            .Select(group => group with { Items = group.Items.Where(item => !removed.Contains(item.Path)).ToList() })
            .Where(group => group.Items.Count > 0)
            .ToList();
        // Drops removed paths so the selection keeps only items that still exist.
        _selection.ExceptWith(removed);
        _results.Rebuild();
        _phase.Outcome = new CleanupOutcome(lines, report.Bytes, clock.Elapsed, _services.Destination,
            CleanupFlow.Failures(report), reading);
        _phase.Show(PainelPhase.Success);
    }

    private void Finish()
    {
        // Done returns to Results while any group remains, such as one holding a folder that was
        // not removed.
        _phase.Show(Groups.Count > 0 ? PainelPhase.Results : PainelPhase.Empty);
    }
}
