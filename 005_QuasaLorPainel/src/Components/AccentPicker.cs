/*
 * Shows the accent choices as a row of round swatches, each a pressable child that calls back into
 * its owner's Select. The owner's Selected value is the shared state that every swatch reads in
 * its Refresh to pick its ring colour, glow and tab stop. Arrow keys step Selected by its index in
 * Choices and stop at either end. A new choice refreshes all swatches, tells the chosen swatch's
 * automation peer that its selection changed, and then raises Changed.
 */
using QuasaLor.Core.Localization;
using QuasaLor.Core.Settings;
using QuasaLor.Painel.Accessibility;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Windows.System;
using Windows.UI;
using Windows.UI.Text;
using Brush = Microsoft.UI.Xaml.Media.Brush;

namespace QuasaLor.Painel.Components;

/// Chooses the accent, as a row of swatches that the arrow keys move through.
///
/// `Changed` fires only for a choice the user made here, never for `Refresh`.
public sealed class AccentPicker : PainelView
{
    /// <summary>
    /// The order of this array sets both the order of the swatches on screen and the index that the
    /// arrow keys step through, and _swatches is filled in the same order.
    /// </summary>
    private static readonly AccentChoice[] Choices = [AccentChoice.Orange, AccentChoice.Lime, AccentChoice.Blue];

    private readonly Func<string> _label;
    private readonly List<Swatch> _swatches = [];

    public event Action<AccentChoice>? Changed;

    public AccentChoice Selected { get; private set; }

    public AccentPicker(Func<string> label, AccentChoice selected)
    {
        _label = label;
        Selected = selected;
        HorizontalAlignment = HorizontalAlignment.Left;

        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
        foreach (var choice in Choices)
        {
            // Selected is already set at this point, so each swatch's constructor-time Refresh
            // draws the right starting ring and tab stop.
            var swatch = new Swatch(this, choice);
            _swatches.Add(swatch);
            row.Children.Add(swatch);
        }
        Content = row;

        KeyDown += OnKey;
    }

    /// The arrow keys select the previous or next accent and move focus to its swatch.
    private void OnKey(object sender, KeyRoutedEventArgs e)
    {
        // Any key other than the four arrows gives 0, so the event stays unhandled and can bubble
        // to the parent.
        var step = e.Key switch { VirtualKey.Left or VirtualKey.Up => -1, VirtualKey.Right or VirtualKey.Down => 1, _ => 0 };
        if (step is 0)
        {
            return;
        }
        // An arrow is marked handled even at the first or last swatch, so it never leaks out to
        // the parent.
        e.Handled = true;

        // With Blue selected, index 2 plus 1 gives 3, which is out of range, so nothing changes
        // and focus stays put.
        var next = Array.IndexOf(Choices, Selected) + step;
        if (next < 0 || next >= Choices.Length)
        {
            return;
        }

        Select(Choices[next]);
        _swatches[next].Focus(FocusState.Keyboard);
    }

    private void Select(AccentChoice choice)
    {
        // Picking the accent that is already selected does nothing, so Changed never fires twice
        // for one choice.
        if (choice == Selected)
        {
            return;
        }
        Selected = choice;

        // Selected is assigned before this, so each swatch's IsChosen and its peer's Selected
        // already report the new choice when the automation event fires.
        Refresh();
        (FrameworkElementAutomationPeer.FromElement(_swatches[Array.IndexOf(Choices, choice)]) as PainelPeer)?.SelectionChanged();
        Changed?.Invoke(choice);
    }

    public override void Refresh()
    {
        foreach (var swatch in _swatches)
        {
            swatch.Refresh();
        }
    }

    protected override AutomationPeer OnCreateAutomationPeer() =>
        new PainelPeer(this, "AccentPicker", AutomationControlType.Group, _label, null) { HasChildren = true };

    private sealed class Swatch : Pressable
    {
        private readonly AccentPicker _owner;
        private readonly AccentChoice _choice;
        private readonly Ellipse _dot = new() { StrokeThickness = 2 };
        private readonly GlowLayer _glow;

        public Swatch(AccentPicker owner, AccentChoice choice) : base(true)
        {
            _owner = owner;
            _choice = choice;
            _glow = new GlowLayer(_dot);
            var grid = new Grid { Background = new SolidColorBrush(Colors.Transparent) };
            grid.Children.Add(_glow.Decoration());
            grid.Children.Add(_dot.Decoration());
            Content = grid;
            Refresh();
        }

        private bool IsChosen => _owner.Selected == _choice;

        /// <summary>
        /// Any choice other than Lime or Blue falls back to the orange key.
        /// </summary>
        private string Spoken => L10n.Painel(_choice switch
        {
            AccentChoice.Lime => "accent.lime",
            AccentChoice.Blue => "accent.blue",
            _ => "accent.orange",
        });

        protected override void Activate() => _owner.Select(_choice);

        public override void Refresh()
        {
            var color = PainelPalette.Rgb((P.IsLight ? PainelTokens.Light : PainelTokens.Dark).Accent(_choice));

            _dot.Width = _dot.Height = _glow.Width = _glow.Height = PainelContext.Metric(26);
            _dot.Fill = color.Brush();
            // The chosen swatch is ringed in the text colour; the others in the page's background.
            _dot.Stroke = (IsChosen ? P.Text : P.Bg).Brush();
            // The glow's strength is 0.8 on the chosen swatch, 0.5 on a hovered swatch, and 0
            // otherwise.
            _glow.Set(color, 6, IsChosen ? 0.8 : Hovered ? 0.5 : 0);

            // The chosen swatch is the one tab stop.
            IsTabStop = IsChosen;
            RefreshFocus(PainelContext.Metric(13));
        }

        protected override AutomationPeer OnCreateAutomationPeer() =>
            new PainelPeer(this, "AccentSwatch", AutomationControlType.RadioButton, () => Spoken, null)
            {
                Selected = () => IsChosen,
                Select = Activate,
            };
    }
}
