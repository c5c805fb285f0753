/*
 * Scans a chosen folder, drive or the home folder into a disk tree off the UI thread, then lets
 * the user walk that tree and mark paths for cleanup. State is shared across calls: `_root` holds
 * the tree, `Trail` is the chain from root to the focused folder, `_marked` holds paths, and
 * `Hovered`/`Cursor` drive the highlight. Every change to navigation or the tree tells `_results`
 * to refresh. The flow runs `StartScan`, then Results, then `AskToClean` with Confirm, then
 * `Clean`. `Clean` prunes the tree, re-resolves the trail and shows Success.
 */
using QuasaLor.App.Shell;
using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Disk;
using QuasaLor.Painel;
using QuasaLor.Painel.Accessibility;
using QuasaLor.Painel.Components;
using QuasaLor.Platform.Disk;
using QuasaLor.Platform.Files;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Diagnostics;
using System.IO;
using Microsoft.Windows.Storage.Pickers;
using QuasaLor.Core.Formatting;
using QuasaLor.Core.Localization;

namespace QuasaLor.App.Channels;

// O Lens. Lugar de mesa: forma um mapa do uso do disco que atravessa-se a pé.
sealed class LensChannel : UserControl
{
	readonly AppServices _services;
	readonly ModulePhaseView _phase;
	readonly LensResults _results;
	/// <summary>
	/// Captured on the constructing thread; the scan and cleaner callbacks run elsewhere and must
	/// enqueue onto this queue before touching the view.
	/// </summary>
	readonly DispatcherQueue _ui = DispatcherQueue.GetForCurrentThread();
	readonly string _home = SystemFacts.Root(KnownRoot.UserProfile) ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
	/// <summary>
	/// Compared ordinally and without case, as Windows paths are. `ToggleMark` keeps one marked
	/// path from lying inside another.
	/// </summary>
	readonly HashSet<string> _marked = new(StringComparer.OrdinalIgnoreCase);
	/// <summary>
	/// Non-null only while a scan runs, so the cancel action does nothing otherwise.
	/// </summary>
	CancellationTokenSource? _scan;
	/// <summary>
	/// Null means the home folder. Once set by `ChooseDisk` or `ChooseFolder`, it is reused by
	/// later rescans.
	/// </summary>
	string? _scanRoot;
	DiskNode? _root;

	public DiskNode? Hovered { get; private set; }

	// A bola da vez do teclado, um degrau abaixo do foco.
	public DiskNode? Cursor { get; private set; }

	// O que o mapa realça agora: atrás do rato quando o há, senão o do
	// teclado, e fora de um nem outro, nada.
	public DiskNode? Highlighted => Hovered ?? Cursor;

	// O item da lista correspondente ao que o mapa realça: o trecho do foco
	// onde ele está, ou o próprio, no nível mais alto. A lista segue-o, para
	// que quem aponta lá continue a ver o que anda a apontar cá, e o caminho
	// inteiro na altura: quem mede um objeto mede também quanto o contém.
	public DiskNode? HighlightedRow
	{
		get
		{
			var node = Highlighted;
			if (node is null) return null;
			var focus = Focused;
			// For example, with focus C:\Users and C:\Users\a\b\f highlighted, the row returned is
			// the child C:\Users\a.
			return focus is null ? null :
				focus.Children.FirstOrDefault(row => DiskNode.IsInside(node.Path, row.Path));
		}
	}

	/// <summary>
	/// `Trail[0]` is the scanned root and the last entry is the folder on screen, so going up is
	/// possible only with two or more levels.
	/// </summary>
	public DiskNode? Focused => Trail.Count > 0 ? Trail[Trail.Count - 1] : null;
	public bool CanGoUp => Trail.Count > 1;

	public IReadOnlyCollection<string> Marked => _marked;

	public IReadOnlyList<DiskNode> Trail { get; private set; } = [];
	public LensChannel(AppServices services)
	{
		_services = services;
		_results = new LensResults(services, this);
		_phase = new ModulePhaseView(
			Channel.Lens,
			() => L10n.String("lens.idle.message"),
			() => L10n.String("lens.empty.message"),
			new ModulePhaseActions(
				StartScan,
				() => _phase.Show(PainelPhase.Results),
				Clean,
				() => _phase.Show(PainelPhase.Results),
				() => _scan?.Cancel(),
				() => services.Open?.Invoke(Channel.Trash),
				null,
				(() => L10n.String("lens.idle.chooseOther"), ChooseFolder)),
			_results)
		{
			ConfirmNote = () => L10n.String("lens.confirm.note")
		};
		Content = _phase;
		_phase.PhaseChanged += () =>
		{
			// Recomputed on every phase change: scanning, the mapped size once a tree exists, or
			// not scanned.
			var reading = _phase.Phase == PainelPhase.Scanning ? ChannelReading.Scanning
				: _root is { } root ? new ChannelReading(() => L10n.String("home.reading.mapped %@", new ByteDisplay(root.Size).Formatted))
				: ChannelReading.NotScanned;
			services.Readings.Report(Channel.Lens, reading);
		};
	}

	/// <summary>
	/// Only a real node whose path equals the home folder gets the localized label; aggregate nodes
	/// keep their own name.
	/// </summary>
	public string DisplayName(DiskNode node)
		=> !node.IsAggregate && string.Equals(node.Path, _home, StringComparison.OrdinalIgnoreCase)
			? L10n.String("lens.home")
			: node.Name;

	public async void StartScan()
	{
		// A scan would replace the tree and marks that confirm and cleaning still rely on.
		if (_phase.Phase is PainelPhase.Scanning or PainelPhase.Confirm or PainelPhase.Cleaning) return;
		// Kept so a cancelled scan returns to Results when an earlier map exists, and to Idle
		// otherwise.
		var previous = _phase.Phase;
		var folder = _scanRoot ?? _home;
		var title = !string.Equals(folder, _home, StringComparison.OrdinalIgnoreCase)
			? Path.GetFileName(folder.TrimEnd('\\')) is { Length: > 0 } name ? name : folder
			: L10n.String("lens.home");
		var scan = _scan = new CancellationTokenSource();
		try
		{
			var cancel = scan.Token;
			_phase.Progress = new ScanProgress([new ScanStep("tree", title, ScanStepState.Running)], 0, folder);
			_phase.Show(PainelPhase.Scanning);
			DiskNode tree;
			try
			{
				tree = await Task.Run(() => new DiskTreeScanner(1000000L, 12).Scan(folder,
					(count, current) => _ui.TryEnqueue(() =>
					{
						// Updates queued before completion or cancellation may arrive late;
						// without this check they would overwrite the next phase's view.
						if (_phase.Phase == PainelPhase.Scanning)
							_phase.Progress = new ScanProgress([new ScanStep("tree", title, ScanStepState.Running)], count, current);
					}),
					cancel), cancel);
			}
			catch (OperationCanceledException)
			{
				_phase.Show(previous == PainelPhase.Results ? PainelPhase.Results : PainelPhase.Idle);
				return;
			}
			finally
			{
				// Cleared on success, failure and cancellation alike, before the outer finally
				// disposes the source.
				_scan = null;
			}
			_root = tree;
			// A new tree restarts at its root. Marks and highlight referred to the old tree, so
			// they are reset.
			Trail = [tree];
			_marked.Clear();
			Hovered = Cursor = null;
			_results.FocusChanged(false);
			_phase.FoundBytes = tree.Size;
			// A root with no children shows the empty phase instead of an empty map.
			_phase.Show(tree.Children.Count > 0 ? PainelPhase.Results : PainelPhase.Empty);
		}
		finally
		{
			scan.Dispose();
		}
	}

	public string? DiskRoot
	{
		get
		{
			var root = _scanRoot;
			// Non-null only for a drive root. "C:\" is its own path root; "C:\Users" is not.
			return root is not null && Path.GetPathRoot(root) == root ? root : null;
		}
	}

	public void ChooseDisk(string root)
	{
		_scanRoot = root;
		StartScan();
	}

	public async void ChooseFolder()
	{
		if (_phase.Phase is PainelPhase.Scanning or PainelPhase.Confirm or PainelPhase.Cleaning) return;
		var picked = await new FolderPicker(_services.WindowId).PickSingleFolderAsync();
		if (picked is null) return;
		// Paths starting with two backslashes (network shares) are refused with a dialog, and the
		// previous scan root stays.
		if (picked.Path.StartsWith("\\\\", StringComparison.Ordinal))
		{
			PainelDialog.Present(() => L10n.String("windows.lens.choose.localOnly.title"), () => L10n.String("windows.lens.choose.localOnly.message"), () => L10n.Painel("success.done"), () => { });
			return;
		}
		_scanRoot = picked.Path;
		StartScan();
	}

	public void Open(DiskNode node, bool byKeyboard)
	{
		// Only a non-empty directory that the current tree can reach becomes the new trail.
		if (_root is not null && node.IsDirectory && node.Children.Count > 0
			&& _root.TrailTo(node.Path) is { } trail)
		{
			Hovered = Cursor = null;
			Trail = trail;
			_results.FocusChanged(byKeyboard);
			AnnounceFocus();
		}
	}

	public void GoUp(bool byKeyboard)
	{
		if (!CanGoUp) return;
		var left = Trail[^1];
		Hovered = null;
		Trail = Trail.Take(Trail.Count - 1).ToList();
		// The folder just left becomes the keyboard cursor, so it stays highlighted in its parent.
		Cursor = left;
		_results.FocusChanged(byKeyboard);
		AnnounceFocus();
	}

	public void GoToLevel(int index)
	{
		// `index` is a trail position. With [C:, Users, a], `GoToLevel(0)` leaves [C:] and puts
		// the cursor on Users; the last index is the current folder and does nothing.
		if (index >= Trail.Count - 1) return;
		Hovered = null;
		Cursor = Trail[index + 1];
		Trail = Trail.Take(index + 1).ToList();
		_results.FocusChanged(false);
		AnnounceFocus();
	}

	void AnnounceFocus()
	{
		if (Focused is { } folder)
			PainelA11y.Announce(this, L10n.String("lens.announce.folder", DisplayName(folder), new ByteDisplay(folder.Size).Spoken),
				false);
	}

	public void SetHovered(DiskNode? node)
	{
		// Equal references skip a redundant highlight refresh.
		if (ReferenceEquals(Hovered, node)) return;
		Hovered = node;
		_results.HighlightChanged();
	}
	public void SetCursor(DiskNode? node)
	{
		if (ReferenceEquals(Cursor, node)) return;
		Cursor = node;
		_results.HighlightChanged();
	}

	/// <summary>
	/// True when the path is a marked path or lies inside one.
	/// </summary>
	public bool IsMarked(string path)
		=> _marked.Any(folder => DiskNode.IsInside(path, folder));

	/// <summary>
	/// Only marks strictly below the path count, not the path itself.
	/// </summary>
	public bool HasMarkedInside(string path)
		=> _marked.Any(item => DiskNode.IsInside(item, path) && !string.Equals(item, path, StringComparison.OrdinalIgnoreCase));

	/// <summary>
	/// A node under a marked ancestor cannot be marked separately, but a marked node can always be
	/// unmarked.
	/// </summary>
	public bool CanMark(DiskNode node)
		=> !node.IsAggregate && (_marked.Contains(node.Path) || !IsMarked(node.Path));

	public void ToggleMark(DiskNode node)
	{
		// The scanned root itself is never marked.
		if (!CanMark(node) || ReferenceEquals(node, _root)) return;
		if (!_marked.Remove(node.Path))
		{
			// Marking a folder absorbs marks already inside it.
			_marked.RemoveWhere(item => DiskNode.IsInside(item, node.Path));
			_marked.Add(node.Path);
		}
		_results.SelectionChanged();
	}

	public List<DiskNode> MarkedNodes()
	{
		if (_root is null) return new List<DiskNode>();
		// Keeps only the outermost marked paths and resolves each in the current tree, dropping
		// any not found. Largest comes first.
		return _marked
			.Where(path => !_marked.Any(other => !string.Equals(other, path, StringComparison.OrdinalIgnoreCase) && DiskNode.IsInside(path, other)))
			.Select(_root.Find)
			.OfType<DiskNode>()
			.OrderByDescending(node => node.Size)
			.ToList();
	}

	/// <summary>
	/// Rebuilt from the marks on every read.
	/// </summary>
	public long MarkedBytes
		=> MarkedNodes().Sum(node => node.Size);

	CleanupLine Line(DiskNode node)
		=> new CleanupLine(node.Path, DisplayName(node), node.ItemCount, node.Size);

	public async void AskToClean()
	{
		var nodes = MarkedNodes();
		if (nodes.Count == 0) return;
		if (!_services.Gate.Allows(LicenceAction.Clean, AskToClean)) return;
		_phase.Destination = _services.Destination;
		_phase.Summary = await CleanupFlow.Summary(
			nodes.Select(Line).ToList(),
			nodes.Select(node => new CleanupItem(node.Path, node.Size, null, true, null, null)).ToList(),
			_services.Settings.Removal);
		_phase.Show(PainelPhase.Confirm);
	}

	async void Clean()
	{
		var nodes = MarkedNodes();
		if (_root is null || nodes.Count == 0) return;
		var mode = _services.Settings.Removal;
		// Paths the confirm summary flagged as too big go to the cleaner; without a summary the
		// set is empty.
		var tooBig = (_phase.Summary?.TooBig ?? Array.Empty<WarnedItem>())
			.Select(item => item.Path)
			.ToHashSet(StringComparer.OrdinalIgnoreCase);
		var progress = new CleaningProgress();
		progress.Start(nodes.Count);
		_phase.Cleaning = progress;
		_phase.Show(PainelPhase.Cleaning);
		var clock = Stopwatch.StartNew();
		var report = await _services.MakeCleaner().RemoveAsync(
			nodes.Select(node => new CleanupItem(node.Path, node.Size, null, true, null, null)).ToList(),
			mode,
			tooBig,
			step => _ui.TryEnqueue(() => progress.Report(step.Done, step.Current)),
			default);
		clock.Stop();
		// Only paths the report confirms as removed leave the tree and the marks; failed ones
		// stay.
		var removed = report.Removed.Select(item => item.Path).ToHashSet(StringComparer.OrdinalIgnoreCase);
		var lines = nodes.Where(node => removed.Contains(node.Path)).Select(Line).ToList();
		var ledger = _services.Record("lens", report, nodes.Where(node => removed.Contains(node.Path)).Sum(node => node.ItemCount));
		// Saved as paths because `Removing` yields a new tree. Levels that no longer resolve drop
		// out, and if none remain the trail restarts at the new root.
		var trailPaths = Trail.Select(node => node.Path).ToList();
		_root = _root.Removing(removed);
		var kept = trailPaths.Select(_root.Find).OfType<DiskNode>().ToList();
		Trail = kept.Count > 0 ? kept : [_root];
		// Drops marks equal to or inside any removed path.
		_marked.RemoveWhere(item => removed.Any(gone => DiskNode.IsInside(item, gone)));
		Hovered = Cursor = null;
		_results.FocusChanged(false);
		_phase.Outcome = new CleanupOutcome(lines, report.Bytes, clock.Elapsed, _services.Destination, CleanupFlow.Failures(report), ledger);
		_phase.Show(PainelPhase.Success);
	}
}
