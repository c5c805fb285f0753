/*
 * Hosts one module's phase cards inside a modal layer and switches between them when Show is
 * called. Show records the new phase and closes any open modal. It then either opens the confirm
 * sheet over the results view, or builds the panel for the new phase and fades it in. Panel and
 * Announce read Summary, Cleaning, Outcome, Destination, FoundBytes and FoundSpoken at that
 * moment, so callers set them before Show. Focus moves into the new panel only if it was inside
 * this view before the change, and every change is announced and raises PhaseChanged.
 */
using QuasaLor.Core.Formatting;
using QuasaLor.Core.Localization;
using QuasaLor.Painel.Accessibility;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace QuasaLor.Painel.Components;

public sealed class ModulePhaseView : UserControl
{
    private readonly Channel _channel;
    private readonly Func<string> _idleMessage, _emptyMessage;
    private readonly ModulePhaseActions _actions;
    private readonly UIElement _results;
    private readonly Grid _host = new();
    private readonly ModalLayer _layer;
    private ScanningPanel? _scanning;
    private bool _focusFollows;
    private bool _lastHadNoKey;

    public PainelPhase Phase { get; private set; }
    public event Action? PhaseChanged;

    /// <summary>
    /// The setter forwards each update to the scanning panel on screen without rebuilding it; the
    /// stored value seeds the next ScanningPanel that Panel builds.
    /// </summary>
    public ScanProgress Progress { get; set { field = value; if (_scanning != null) _scanning.Progress = value; } } = ScanProgress.Empty;
    public CleanupSummary? Summary { get; set; }
    public CleaningProgress? Cleaning { get; set; }
    public CleanupOutcome? Outcome { get; set; }
    public CleanDestination Destination { get; set; }
    public long FoundBytes { get; set; }
    public string? FoundSpoken { get; set; }
    public Func<string>? ConfirmNote { get; set; }

    public ModulePhaseView(Channel channel, Func<string> idleMessage, Func<string> emptyMessage,
                           ModulePhaseActions actions, UIElement results)
    {
        _channel = channel; _idleMessage = idleMessage; _emptyMessage = emptyMessage;
        _actions = actions; _results = results;
        _layer = new ModalLayer(_host);
        Content = _layer;
        Swap(Panel(PainelPhase.Idle));
    }

    public void Show(PainelPhase phase)
    {
        var old = Phase;
        // Asking for the phase already shown does nothing, so the current panel is not rebuilt and
        // nothing is announced again.
        if (old == phase) return;
        Phase = phase;

        // The Cleaning panel is never focused, so leaving it would read as no focus here. Keeping
        // the earlier reading lets focus follow into the panel that comes after cleaning.
        if (!_lastHadNoKey) _focusFollows = HasFocus();

        if (_layer.IsShowing) _layer.Close();

        if (phase == PainelPhase.Confirm)
        {
            // From Results the results view is already hosted; from any other phase it is swapped
            // in first so it sits under the sheet.
            if (old != PainelPhase.Results) Swap(_results);
            // With no Summary set, the sheet gets an empty summary with no lines.
            var confirm = new ConfirmCleanupSheet(Summary ?? new CleanupSummary(Array.Empty<CleanupLine>(), null, false, null), Destination,
                ConfirmNote, _actions.CancelConfirm, _actions.Confirm, _actions.DeselectTooBig);
            // CancelConfirm goes to both the sheet and the layer.
            _layer.Show(confirm, confirm.First, _actions.CancelConfirm);
            _lastHadNoKey = false;
        }
        else if (phase != PainelPhase.Results || old != PainelPhase.Confirm)
        {
            // Results reached from Confirm skips this branch: the results view is still hosted,
            // and closing the layer above was enough.
            var panel = Panel(phase);
            Swap(panel);
            // Cleaning is flagged so its panel is not focused here, and the next Show keeps the
            // previous focus reading.
            _lastHadNoKey = phase == PainelPhase.Cleaning;
            if (_focusFollows && !_lastHadNoKey) FocusOnLoad(panel);
        }

        Announce(old, phase);
        PhaseChanged?.Invoke();
    }

    private UIElement Panel(PainelPhase phase)
    {
        // Cleared before every build, so Progress only forwards to a scanning panel while it is
        // the one shown.
        _scanning = null;
        return phase switch
        {
            PainelPhase.Idle => new IdlePanel(_channel, _idleMessage, _actions.Scan, _actions.IdleSecondary),
            PainelPhase.Scanning => _scanning = new ScanningPanel(_channel, _actions.Stop!) { Progress = Progress },
            PainelPhase.Cleaning => new CleaningPanel(_channel, Summary?.Bytes ?? 0, Summary?.Count ?? 0, Cleaning),
            PainelPhase.Success => new CleanupSuccessPanel(Outcome ?? new CleanupOutcome(Array.Empty<CleanupLine>(), 0, default, Destination, null, null), _actions.EmptyTrash, _actions.Done),
            PainelPhase.Empty => new EmptyPanel(_channel, _emptyMessage, _actions.Scan),
            _ => _results
        };
    }

    // The outgoing panel leaves its slot at once; only the incoming one fades in.
    private void Swap(UIElement panel)
    {
        _host.Children.Clear();
        panel.Opacity = 0;
        _host.Children.Add(panel);
        PainelMotion.To(panel, nameof(UIElement.Opacity), 1, 250);
    }

    private bool HasFocus()
    {
        if (XamlRoot == null) return false;
        DependencyObject? node = FocusManager.GetFocusedElement(XamlRoot) as DependencyObject;
        // Walks up the visual parents from the focused element; the result is true only if this
        // view is one of its ancestors.
        while (node != null) { if (node == this) return true; node = VisualTreeHelper.GetParent(node); }
        return false;
    }

    private static void FocusOnLoad(UIElement panel)
    {
        if (panel is not FrameworkElement element) return;
        void Focus(object sender, RoutedEventArgs e)
        {
            // The handler removes itself, so focus is moved only on the panel's first Loaded.
            element.Loaded -= Focus;
            var primary = (panel as PhasePanel)?.Primary;
            // Fallback order: the panel's Primary, then the panel itself if it is a tab-stop
            // Control, then its first focusable descendant.
            if (primary == null) primary = panel is Control c && panel.IsTabStop ? c : FocusManager.FindFirstFocusableElement(panel) as Control;
            primary?.Focus(FocusState.Programmatic);
        }
        element.Loaded += Focus;
    }

    private void Announce(PainelPhase old, PainelPhase phase)
    {
        // The sound plays on every Success, even when no Outcome is set and nothing is spoken.
        if (phase == PainelPhase.Success) PainelSound.Done();
        var text = phase switch
        {
            PainelPhase.Scanning => L10n.Painel("phase.announce.scanning", ChannelInfo.Title(_channel)),
            PainelPhase.Results when old == PainelPhase.Scanning => L10n.Painel("phase.announce.results", FoundSpoken ?? new ByteDisplay(FoundBytes).Spoken),
            PainelPhase.Empty when old == PainelPhase.Scanning => L10n.Painel("phase.announce.empty"),
            PainelPhase.Cleaning => L10n.Painel("phase.announce.cleaning"),
            PainelPhase.Success when Outcome != null => L10n.Painel("phase.announce.success", new ByteDisplay(Outcome.Bytes).Spoken),
            _ => null
        };
        if (text != null) PainelA11y.Announce(this, text, phase is PainelPhase.Results or PainelPhase.Success or PainelPhase.Empty);
    }
}
