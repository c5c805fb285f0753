/*
 * Draws a progress value as a row or column of discrete cells that light in order. The constructor
 * clamps the fraction and builds a fixed set of cells in the nested panel. Each Refresh converts
 * the tint into a colour and repaints those same cells in place. The panel works out how much of
 * each cell is lit and clips a partly lit cell to that share. Assistive technology reads the meter
 * as a progress bar through label and value delegates, and it is told about each change of
 * Fraction.
 */
using System.Globalization;
using QuasaLor.Core.Localization;
using QuasaLor.Painel.Accessibility;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;

namespace QuasaLor.Painel.Components;

/// <summary>Which colour the lit cells of a meter take.</summary>
public enum MeterTint
{
    /// Lit in the palette's text colour.
    Text,

    /// <summary>Lit in accent.</summary>
    Accent,

    /// <summary>Lit in the dimmer text colour.</summary>
    Muted,
}

/// Discrete-cell meter: lit/unlit cells filled in order, with the accent optionally on the trailing cells.
public sealed partial class LedMeter : PainelView
{
    /// <summary>
    /// Built once in the constructor and never replaced, so Refresh only restyles its existing
    /// cells.
    /// </summary>
    private readonly CellPanel _panel;
    private readonly Func<string> _label;
    private readonly Func<string>? _value;
    /// <summary>
    /// Number of trailing cells painted in the accent colour instead of the lit colour; values of 0
    /// or less turn this off.
    /// </summary>
    private readonly int _accentTail;
    /// <summary>
    /// Unscaled cross-axis size; Refresh passes it through PainelContext.Metric each time, and null
    /// lets the panel fill whatever cross space it is given.
    /// </summary>
    private readonly double? _thickness;
    private double _fraction;
    private MeterTint _tint;

    /// Colour of the lit cells.
    public MeterTint Tint
    {
        get => _tint;
        set
        {
            // Skips the repaint when the tint is unchanged. The constructor's first assignment
            // compares against the default Text, so a Text meter is painted by the later Refresh
            // call instead.
            if (_tint == value) return;
            _tint = value;
            Refresh();
        }
    }

    /// <param name="fraction">Lit fraction, 0…1.</param>
    /// <param name="cells">Number of cells.</param>
    /// <param name="label">Localised label composer, callable so it updates on culture change.</param>
    /// <param name="value">Spoken value composer; defaults to the percent.</param>
    /// <param name="tint">Lit-cell colour.</param>
    /// <param name="accentTail">How many trailing cells take the accent; 0 = none.</param>
    /// <param name="thickness">Cell height when horizontal, width when vertical; null = fill the available cross axis.</param>
    public LedMeter(double fraction, int cells, Func<string> label, Func<string>? value = null,
                    MeterTint tint = MeterTint.Text, int accentTail = 0,
                    bool vertical = false, double? thickness = 8,
                    double spacing = 3, double cornerRadius = 2)
    {
        _label = label;
        _value = value;
        _accentTail = accentTail;
        _thickness = thickness;
        // The fraction is clamped before anything is drawn, so painting only ever sees values in
        // 0…1.
        _fraction = Clamp(fraction);
        // At least one cell is kept so that the panel's divisions by the cell count stay valid.
        // For example, cells = 0 still gives one cell.
        _panel = new CellPanel(Math.Max(cells, 1), vertical, spacing, cornerRadius);
        // Goes through the setter, which may call Refresh, so _panel must already exist at this
        // point.
        Tint = tint;
        Content = _panel.Decoration();
        Refresh();
    }

    /// Trial meter: one cell per day of the trial, spoken as days of the total.
    public static LedMeter Trial(int days, int of = 7, MeterTint tint = MeterTint.Text,
                                 double thickness = 8, double spacing = 3)
        => new((double)days / Math.Max(of, 1), Math.Max(of, 1),
               () => L10n.Painel("meter.trial.label"),
               () => L10n.Painel("meter.days.value %lld %lld", days, of),
               tint, accentTail: 0, thickness: thickness, spacing: spacing);

    /// Lit fraction, 0…1 — non-finite input becomes 0.
    public double Fraction
    {
        get => _fraction;
        set
        {
            // Reads the spoken value before the fraction changes, because the default composer
            // formats _fraction and would otherwise report the new value as both old and new.
            var old = SpokenValue();
            _fraction = Clamp(value);
            Refresh();
            (FrameworkElementAutomationPeer.FromElement(this) as PainelPeer)?.ValueChanged(old, SpokenValue());
        }
    }

    /// <summary>
    /// NaN and ±infinity become 0; finite values are pinned to the range, so 1.4 gives 1 and -0.2
    /// gives 0.
    /// </summary>
    private static double Clamp(double value) => double.IsFinite(value) ? Math.Clamp(value, 0, 1) : 0;

    /// <summary>
    /// Without a caller composer, formats the fraction as a whole percent in the current culture,
    /// e.g. 0.42 reads as 42 percent in that culture's pattern.
    /// </summary>
    private string SpokenValue() => _value?.Invoke() ?? _fraction.ToString("P0", CultureInfo.CurrentCulture);

    /// <inheritdoc />
    public override void Refresh()
    {
        // Thickness is rescaled on every refresh, so a change in the metric scale reaches the
        // cells. The panel only re-measures when the scaled value actually differs.
        _panel.Thickness = _thickness is { } px ? PainelContext.Metric(px) : null;
        var lit = _tint switch
        {
            MeterTint.Accent => P.Accent,
            MeterTint.Muted => P.Faint,
            _ => P.Text,
        };
        // The unlit track always uses LedOff. An outline is drawn only when the palette asks for
        // unlit outlines; otherwise null removes the border.
        _panel.Paint(_fraction, lit, P.Accent, _accentTail, P.LedOff, P.OutlinesUnlit ? P.Border : null);
    }

    /// <inheritdoc />
    protected override AutomationPeer OnCreateAutomationPeer()
        => new PainelPeer(this, "LedMeter", AutomationControlType.ProgressBar, _label, SpokenValue);

    /// Lays the cells out along one axis; a partly lit cell clips its lit layer with a rectangle geometry.
    private sealed class CellPanel : Panel
    {
        /// <summary>
        /// One entry per cell, in fill order. The Lit border sits above the Track border in the
        /// cell's grid and is the layer that gets clipped.
        /// </summary>
        private readonly List<(Grid Cell, Border Track, Border Lit)> _cells = new();
        /// <summary>
        /// Holds the last painted lit amount (0…1) for each lit layer, so a later SizeChanged can
        /// rebuild the clip without repainting.
        /// </summary>
        private readonly Dictionary<Border, double> _amounts = new();
        private readonly bool _vertical;
        private readonly double _spacing;
        private double? _thickness;

        /// Built once; Paint only restyles these cells.
        public CellPanel(int cells, bool vertical, double spacing, double radius)
        {
            _vertical = vertical;
            _spacing = spacing;
            var corner = new CornerRadius(radius);
            for (var i = 0; i < cells; i++)
            {
                var track = new Border { CornerRadius = corner };
                var lit = new Border { CornerRadius = corner };
                var cell = new Grid();
                cell.Children.Add(track);
                cell.Children.Add(lit);
                // The clip rectangle is in pixels, so it must be rebuilt whenever the cell's size
                // changes after layout.
                cell.SizeChanged += (_, e) => ClipLit(lit, e.NewSize);
                _cells.Add((cell, track, lit));
                Children.Add(cell);
            }
        }

        public double? Thickness
        {
            set
            {
                // Equal values skip the re-measure.
                if (_thickness == value) return;
                _thickness = value;
                InvalidateMeasure();
            }
        }

        public void Paint(double fraction, Windows.UI.Color litColor, Windows.UI.Color accent, int accentTail, Windows.UI.Color offColor, Windows.UI.Color? outline)
        {
            // Converts the fraction into a count of lit cells. For example, 0.55 across 4 cells
            // gives exact = 2.2, so the amounts are 1, 1, 0.2 and 0; the last one is clamped up
            // from -0.8.
            var exact = fraction * _cells.Count;
            var lit = PainelBrushes.Brush(litColor);
            var accentFill = PainelBrushes.Brush(accent);
            var off = PainelBrushes.Brush(offColor);
            var line = outline is { } o ? PainelBrushes.Brush(o) : null;
            for (var i = 0; i < _cells.Count; i++)
            {
                var (cell, track, top) = _cells[i];
                var amount = Math.Clamp(exact - i, 0, 1);
                track.Background = off;
                track.BorderBrush = line;
                // The track's border thickness follows whether an outline colour was supplied, so
                // hiding outlines also removes their 1-pixel inset.
                track.BorderThickness = new Thickness(outline is null ? 0 : 1);
                // The accent goes to the last accentTail indices. With 10 cells and a tail of 2,
                // cells 8 and 9 take it; a tail as large as the cell count colours every cell.
                top.Background = accentTail > 0 && i >= _cells.Count - accentTail ? accentFill : lit;
                top.Visibility = amount > 0 ? Visibility.Visible : Visibility.Collapsed;
                // The amount is stored before clipping, because ClipLit reads it from the
                // dictionary.
                _amounts[top] = amount;
                // Before the first layout ActualWidth and ActualHeight are 0, which gives an empty
                // clip. The SizeChanged handler then redoes the clip at the real size.
                ClipLit(top, new Windows.Foundation.Size(cell.ActualWidth, cell.ActualHeight));
            }
        }

        private void ClipLit(Border lit, Windows.Foundation.Size size)
        {
            // An unpainted layer defaults to 0, which means no clip; a collapsed layer needs none.
            var amount = _amounts.GetValueOrDefault(lit);
            // Fully lit and unlit cells need no clip. A vertical cell keeps its bottom share, so
            // height 20 with amount 0.25 clips to y = 15, height 5. A horizontal cell keeps its
            // left share.
            lit.Clip = amount is <= 0 or >= 1 ? null : new Microsoft.UI.Xaml.Media.RectangleGeometry
            {
                Rect = _vertical
                    ? new Windows.Foundation.Rect(0, size.Height * (1 - amount), size.Width, size.Height * amount)
                    : new Windows.Foundation.Rect(0, 0, size.Width * amount, size.Height),
            };
        }

        protected override Windows.Foundation.Size MeasureOverride(Windows.Foundation.Size available)
        {
            var span = _vertical ? available.Height : available.Width;
            var cross = _thickness ?? (_vertical ? available.Width : available.Height);
            // With unbounded space along the axis, each cell falls back to 8 plus the gaps. For
            // example, 5 cells with spacing 3 need 5·8 + 4·3 = 52.
            if (double.IsInfinity(span)) span = _cells.Count * 8 + _spacing * (_cells.Count - 1);
            if (double.IsInfinity(cross)) cross = 8;
            // Shares out what is left after the gaps: span 100 with 5 cells and spacing 3 gives
            // (100 − 12) / 5 = 17.6 per cell. The result never goes below zero.
            var cell = Math.Max((span - _spacing * (_cells.Count - 1)) / _cells.Count, 0);
            var each = _vertical ? new Windows.Foundation.Size(cross, cell) : new Windows.Foundation.Size(cell, cross);
            foreach (var child in Children) child.Measure(each);
            // Asks for the whole span along the axis, so the meter stretches to fill the space it
            // is offered.
            return _vertical ? new Windows.Foundation.Size(cross, span) : new Windows.Foundation.Size(span, cross);
        }

        protected override Windows.Foundation.Size ArrangeOverride(Windows.Foundation.Size final)
        {
            var span = _vertical ? final.Height : final.Width;
            var cross = _vertical ? final.Width : final.Height;
            var cell = Math.Max((span - _spacing * (_cells.Count - 1)) / _cells.Count, 0);
            for (var i = 0; i < _cells.Count; i++)
            {
                // Each cell starts one cell plus one gap after the previous one.
                var at = i * (cell + _spacing);
                // Vertical meters place cell 0 at the bottom, so cells light from the bottom up,
                // matching the bottom-anchored clip in ClipLit.
                _cells[i].Cell.Arrange(_vertical
                    ? new Windows.Foundation.Rect(0, span - at - cell, cross, cell)
                    : new Windows.Foundation.Rect(at, 0, cell, cross));
            }
            return final;
        }
    }
}
