using System;
using System.Collections.Generic;
using QuasaLor.Painel.Accessibility;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;

namespace QuasaLor.Painel.Components;

// One segment of a SegmentedPicker. Spoken is the phrase a reader hears
// for this segment; Title is the short label drawn.
public sealed record SegmentOption(Func<string> Title, Func<string>? Spoken = null);

// Labels shown together, one chosen -- the cleanup gesture's mode control,
// in the brand dress: mono uppercase labels,
// ink stepping Muted->OnText, a sliding Text pill, and a sunken well
// holding the row. One widget drawn once replaces the three outlined
// buttons that each carried half the job.
public sealed class SegmentedPicker : PainelView
{
    private readonly Func<string> _label;

    private readonly Border _well = new()
    {
        BorderThickness = new Thickness(1),
        CornerRadius = new CornerRadius(10),
    };

    private readonly Border _pill = new()
    {
        CornerRadius = new CornerRadius(7),
    };

    private readonly TranslateTransform _pillOffset = new();
    private readonly StackPanel _row = new() { Orientation = Orientation.Horizontal };
    private readonly List<Segment> _segments = [];

    // Where the pill was last placed, so an idempotent LayoutUpdated pass
    // leaves a running animation alone.
    private double _targetX = double.NaN;
    private double _targetY = double.NaN;

    public SegmentedPicker(Func<string> label, IReadOnlyList<SegmentOption> options, int selected = 0)
    {
        _label = label;
        // Selected is not checked against the option count; an index out of range throws at the
        // first pill placement.
        Selected = selected;

        // The widget sizes to its segments and sits hard-left rather than
        // stretching across its column.
        HorizontalAlignment = HorizontalAlignment.Left;

        for (var i = 0; i < options.Count; i++)
        {
            var segment = new Segment(this, i, options[i]);
            _segments.Add(segment);
            _row.Children.Add(segment);
        }

        _pill.RenderTransform = _pillOffset;

        var content = new Grid();

        // The pill is decoration; the segments beside it stay automation
        // content.
        var pillLayer = new Canvas { IsHitTestVisible = false };
        PainelA11y.Decoration(pillLayer);
        pillLayer.Children.Add(_pill);
        content.Children.Add(pillLayer);
        content.Children.Add(_row);
        _well.Child = content;
        Content = _well;

        // Layout is the single source of truth for the pill: it tracks the
        // selected segment's own size and position, so a restructured row
        // or a resize cannot leave a stale rectangle behind.
        _row.LayoutUpdated += (_, _) => PlacePill();

        // A disabled widget reads as inert in the dress: the well dims as a
        // whole.
        IsEnabledChanged += (_, _) => Opacity = IsEnabled ? 1.0 : 0.4;

        KeyDown += OnKey;
        Refresh();
    }

    // The row is the widget's single horizontal unit: the pill measures
    // and places the *selected segment*, so the chosen choice must stay
    // visible at every width the window allows. When the segments' natural
    // total plus the well's padding and border would not fit, the row
    // wraps to a stacked column instead of being clipped by the well.
    //
    // Deterministic on the measured total, never on a clip event: a width
    // threshold with hysteresis the size never re-crosses is exactly the
    // latched-state defect to avoid here.
    protected override Size MeasureOverride(Size available)
    {
        var natural = new Size(double.PositiveInfinity, double.PositiveInfinity);
        var total = 0.0;
        foreach (var segment in _segments)
        {
            segment.Measure(natural);
            total += segment.DesiredSize.Width;
        }

        // Chrome covers both sides of the padding and the border that the well adds around the
        // row.
        var chrome = _well.Padding.Left + _well.Padding.Right + _well.BorderThickness.Left + _well.BorderThickness.Right;
        // The comparison is made afresh on every measure with the segments at their natural
        // widths, so the row goes back to horizontal as soon as it fits again.
        _row.Orientation = total + chrome > available.Width
            ? Orientation.Vertical
            : Orientation.Horizontal;

        return base.MeasureOverride(available);
    }

    private void OnKey(object sender, KeyRoutedEventArgs e)
    {
        var direction = e.Key switch
        {
            Windows.System.VirtualKey.Left or Windows.System.VirtualKey.Up => -1,
            Windows.System.VirtualKey.Right or Windows.System.VirtualKey.Down => 1,
            _ => 0,
        };

        if (direction == 0)
        {
            return;
        }

        // Arrow keys are marked handled even at either end, so focus does not leave the picker;
        // movement stops at the ends rather than wrapping.
        e.Handled = true;

        var next = Selected + direction;
        if (next < 0 || next >= _segments.Count)
        {
            return;
        }

        Select(next);
        // Focus follows the selection, so the only tab stop stays on the chosen segment.
        _segments[next].Focus(FocusState.Keyboard);
    }

    public int Selected { get; private set; }

    public event Action<int>? SelectionChanged;

    // Moves focus onto the selected segment, for a selection change that
    // arrives from outside a keypress.
    public void FocusSelected() => _segments[Selected].Focus(FocusState.Programmatic);

    // Shows a selection without raising SelectionChanged -- the mode
    // reconcile happens in its consumer, which must not re-enter through
    // this.
    public void Show(int index)
    {
        // Show and Select both skip an unchanged index, so repeating a selection does no work.
        if (index == Selected)
        {
            return;
        }

        Selected = index;
        Refresh();
    }

    private void Select(int index)
    {
        if (index == Selected)
        {
            return;
        }

        Selected = index;
        Refresh();

        // SelectionChanged fires only after every segment's state agrees, so
        // listeners reconcile against the final truth and a rejection
        // reverts the whole selection, not just the pill that moved.
        (FrameworkElementAutomationPeer.FromElement(_segments[index]) as PainelPeer)?.SelectionChanged();
        SelectionChanged?.Invoke(index);
    }

    private void PlacePill()
    {
        var segment = _segments[Selected];
        // Before the first layout the segment has no width; the pill waits for a later
        // LayoutUpdated.
        if (segment.ActualWidth <= 0)
        {
            return;
        }

        // The pill's target position is read in the *row's* live layout, not
        // Selected x cellWidth: segments are measured at their own labels'
        // widths, so a fixed per-cell stride places the pill off its own
        // segment. Re-snap on any de-sync rather than only on equal sizes.
        var origin = segment.TransformToVisual(_row).TransformPoint(default);
        var x = origin.X;
        var y = origin.Y;
        // Placing only on a change of more than half a pixel keeps repeated layout passes from
        // restarting the slide.
        if (Math.Abs(_pill.Width - segment.ActualWidth) < 0.5
            && Math.Abs(_pill.Height - segment.ActualHeight) < 0.5
            && Math.Abs(_targetX - x) < 0.5
            && Math.Abs(_targetY - y) < 0.5)
        {
            return;
        }

        // Size is set straight away and only the position animates.
        _pill.Width = segment.ActualWidth;
        _pill.Height = segment.ActualHeight;

        // Snap only at the first placement (there is nothing to carry
        // from); a re-placement -- a restructured row or a resize by the
        // panel's layout -- animates the pill from where it is.
        _targetX = x;
        _targetY = y;

        // The first placement snaps because there is no earlier position to slide from.
        if (_placed)
        {
            PainelMotion.To(_pillOffset, "X", x, 180, null, null);
            PainelMotion.To(_pillOffset, "Y", y, 180, null, null);
        }
        else
        {
            _pillOffset.X = x;
            _pillOffset.Y = y;
        }

        _placed = true;
    }

    private bool _placed;

    public override void Refresh()
    {
        _well.Background = PainelBrushes.Brush(P.Bg);
        _well.BorderBrush = PainelBrushes.Brush(P.Border);
        // Padding changes can change the chrome width used when measuring.
        _well.Padding = new Thickness(PainelContext.Metric(3));
        _pill.Background = PainelBrushes.Brush(P.Text);

        // The pill follows the measured row: snapping here would race the
        // re-measured label widths, so an in-flight animation keeps its own
        // pace until LayoutUpdated retargets it.

        foreach (var segment in _segments)
        {
            segment.Refresh();
        }
    }

    protected override AutomationPeer OnCreateAutomationPeer() =>
        new PainelPeer(this, nameof(SegmentedPicker), AutomationControlType.Group, _label, null) { HasChildren = true };

    private sealed class Segment : Pressable
    {
        private readonly SegmentedPicker _owner;
        private readonly int _index;
        private readonly SegmentOption _option;

        private readonly TextBlock _text = new();

        public Segment(SegmentedPicker owner, int index, SegmentOption option)
            : base(true)
        {
            _owner = owner;
            _index = index;
            _option = option;

            Content = new Border
            {
                Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent),
                Child = PainelA11y.Decoration(_text),
            };
            Refresh();
        }

        private bool IsChosen => _owner.Selected == _index;

        protected override void Activate() => _owner.Select(_index);

        public override void Refresh()
        {
            PainelFonts.Set(_text, PainelFonts.MonoMedium, 11, FontWeights.Medium, 0.1);
            // Titles are uppercased in the current culture, so casing rules follow the user's
            // locale.
            _text.Text = _option.Title().ToUpper(System.Globalization.CultureInfo.CurrentCulture);
            _text.Foreground = PainelBrushes.Brush(IsChosen ? P.OnText : P.Muted);
            _text.Margin = new Thickness(PainelContext.Metric(12), PainelContext.Metric(7), PainelContext.Metric(12), PainelContext.Metric(7));

            // Only the chosen segment is a tab stop; arrow keys move between the segments.
            IsTabStop = IsChosen;
            RefreshFocus(7);
        }

        protected override AutomationPeer OnCreateAutomationPeer() =>
            new PainelPeer(this, "SegmentedOption", AutomationControlType.RadioButton, _option.Spoken ?? _option.Title, null)
            {
                Selected = () => IsChosen,
                Select = Activate,
            };
    }
}
