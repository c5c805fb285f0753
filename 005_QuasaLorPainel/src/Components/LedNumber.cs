/*
 * Shows a large numeric reading as separate integer, dot, fraction and unit parts that sit on one
 * shared text baseline. A parts supplier is called on every Refresh and every automation read, so
 * the reading always reflects current data rather than a snapshot. Refresh restyles the fixed
 * children from the current size and colours and then forces the row to re-measure. BaselineRow
 * lines up text children by their baseline and lifts non-text children, such as the dot, above
 * that line.
 */
using QuasaLor.Core.Formatting;
using QuasaLor.Painel.Accessibility;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;

namespace QuasaLor.Painel.Components;

/// The headline reading: integer + lit-dot decimal + unit.
public sealed partial class LedNumber : PainelView
{
    /// Reading of a byte count, split into integer, fraction and unit.
    public static LedNumber Bytes(Func<long> bytes, double size = 150, double? unitSize = null,
                                  Func<Windows.UI.Color>? color = null, Func<Windows.UI.Color>? unitColor = null,
                                  Func<string>? label = null)
        => new(() =>
        {
            // A new ByteDisplay is built from the current byte count on every call, so each
            // Refresh and each spoken read picks up fresh data.
            var display = new ByteDisplay(bytes());
            return (display.IntegerPart, display.FractionPart, display.Unit, display.Spoken);
        }, size, unitSize, color, unitColor, label);

    /// <summary>Reading composed by the caller.</summary>
    /// <param name="parts">
    /// Supplier of (integer, fraction fragment WITHOUT its decimal separator, unit, spoken reading); pass a null
    /// fraction for integer-only readings and a null unit to hide the unit.
    /// </param>
    public static LedNumber Parts(Func<(string Integer, string? Fraction, string? Unit, string Spoken)> parts, double size = 150, double? unitSize = null,
                                  Func<Windows.UI.Color>? color = null, Func<Windows.UI.Color>? unitColor = null,
                                  Func<string>? label = null)
        => new(parts, size, unitSize, color, unitColor, label);

    /// <summary>
    /// Dot side as a fraction of the em size, which Refresh computes with PainelContext.Font.
    /// </summary>
    private const double DotEm = 0.09;
    /// <summary>
    /// Space left on each side of the dot, in em.
    /// </summary>
    private const double DotMarginEm = 0.05;
    /// <summary>
    /// How far the dot's bottom is raised above the shared baseline, in em.
    /// </summary>
    private const double DotLiftEm = 0.005;
    /// <summary>
    /// Unit font size as a share of the number size when no explicit unit size is set; for example,
    /// 150 gives 48.
    /// </summary>
    private const double UnitRatio = 0.32;
    /// <summary>
    /// Gap before the unit, in em.
    /// </summary>
    private const double UnitGapEm = 0.12;

    private double _size;
    private double? _unitSize;
    private readonly Func<Windows.UI.Color>? _color;
    private readonly Func<Windows.UI.Color>? _unitColor;
    private readonly Func<string>? _label;
    private Func<(string Integer, string? Fraction, string? Unit, string Spoken)> _parts;
    private readonly BaselineRow _row = new();
    private readonly TextBlock _integer = new(), _fraction = new(), _unit = new();
    private readonly Rectangle _dot = new();
    private LedNumber(Func<(string Integer, string? Fraction, string? Unit, string Spoken)> parts, double size,
                      double? unitSize, Func<Windows.UI.Color>? color, Func<Windows.UI.Color>? unitColor, Func<string>? label)
    {
        _parts = parts;
        _size = size;
        _unitSize = unitSize;
        _color = color;
        _unitColor = unitColor;
        _label = label;
        // The four children are added in visual order, so the row reads integer, dot, fraction,
        // unit from left to right.
        foreach (var decoration in new[] { _integer, _fraction, _unit }) decoration.Decoration();
        _dot.Decoration();
        _row.Children.Add(_integer);
        _row.Children.Add(_dot);
        _row.Children.Add(_fraction);
        _row.Children.Add(_unit);
        Content = _row;
        Refresh();
    }

    /// Readout size — the integer's font (the fraction and unit scale with it); setting it re-measures the row.
    public double NumberSize { set { _size = value; Refresh(); } }

    /// Unit glyph size — until set, the unit keeps its ratio to the number.
    public double UnitSize { set { _unitSize = value; Refresh(); } }

    /// <inheritdoc />
    public override void Refresh()
    {
        // The supplier is called once per refresh, so all parts come from the same reading.
        var (integer, fraction, unit, _) = _parts();
        var tint = PainelBrushes.Brush(_color?.Invoke() ?? P.Accent);
        PainelFonts.Set(_integer, PainelFonts.Doto, _size, FontWeights.Black);
        _integer.Text = integer;
        _integer.Foreground = tint;
        var shown = fraction is not null;
        var em = PainelContext.Font(_size);
        // A null fraction hides both the dot and the fraction, which leaves an integer-only
        // reading.
        _dot.Visibility = _fraction.Visibility = shown ? Visibility.Visible : Visibility.Collapsed;
        _dot.Width = _dot.Height = em * DotEm;
        _dot.Margin = new Thickness(em * DotMarginEm, 0, em * DotMarginEm, 0);
        _dot.Fill = tint;
        PainelFonts.Set(_fraction, PainelFonts.Doto, _size, FontWeights.Black);
        _fraction.Text = fraction ?? "";
        _fraction.Foreground = tint;
        // The dot is not text, so it needs an explicit lift to sit just above the digits' baseline
        // instead of below it.
        BaselineRow.SetBaselineLift(_dot, em * DotLiftEm);
        _unit.Visibility = unit is null ? Visibility.Collapsed : Visibility.Visible;
        PainelFonts.Set(_unit, PainelFonts.Doto, _unitSize ?? _size * UnitRatio, FontWeights.Bold);
        // The unit is uppercased in the current culture.
        _unit.Text = unit?.ToUpper(System.Globalization.CultureInfo.CurrentCulture) ?? "";
        _unit.Foreground = PainelBrushes.Brush(_unitColor?.Invoke() ?? P.Text);
        _unit.Margin = new Thickness(em * UnitGapEm, 0, 0, 0);
        // Text and sizes may have changed, and the row keeps its baseline from the last measure,
        // so it must measure again.
        _row.InvalidateMeasure();
    }

    /// <inheritdoc />
    protected override AutomationPeer OnCreateAutomationPeer()
        => new PainelPeer(this, "LedNumber", AutomationControlType.Text,
                          () =>
                          {
                              // Reads the supplier again at the time it is queried, so the spoken
                              // value is current. A label, when given, goes in front, separated by
                              // a comma.
                              var spoken = _parts().Spoken;
                              return _label is null ? spoken : _label() + ", " + spoken;
                          });
}

/// <summary>Lays children in a row on a shared baseline.</summary>
public sealed class BaselineRow : Panel
{
    /// Per-child lift above the shared baseline for children that are not text.
    public static readonly DependencyProperty BaselineLiftProperty =
        DependencyProperty.RegisterAttached("BaselineLift", typeof(double), typeof(BaselineRow),
                                   new PropertyMetadata(0d));

    /// <summary>Lifts a child up from the shared baseline.</summary>
    public static void SetBaselineLift(UIElement element, double value)
        => element.SetValue(BaselineLiftProperty, value);

    /// <summary>
    /// Computed in MeasureOverride and reused by ArrangeOverride, so arranging relies on a prior
    /// measure pass.
    /// </summary>
    private double _baseline;

    /// <summary>
    /// Gives the distance from a child's top down to the shared baseline. For text that is its
    /// baseline offset plus its top margin. Any other child counts its whole height plus its lift,
    /// so its bottom sits on the baseline raised by that lift.
    /// </summary>
    private double Above(UIElement child)
        => child is TextBlock text
            ? text.BaselineOffset + text.Margin.Top
            : child.DesiredSize.Height + (double)child.GetValue(BaselineLiftProperty);

    /// <inheritdoc />
    protected override Windows.Foundation.Size MeasureOverride(Windows.Foundation.Size available)
    {
        var width = 0d;
        var below = 0d;
        _baseline = 0;
        foreach (var child in Children)
        {
            // Every child is measured unbounded, including collapsed ones, before collapsed
            // children are left out of the totals.
            child.Measure(new Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity));
            if (child.Visibility == Visibility.Collapsed) continue;
            width += child.DesiredSize.Width;
            var above = Above(child);
            // The baseline drops to the deepest 'above' among all children, and the height below
            // it covers the deepest descent, so the desired height is their sum.
            _baseline = Math.Max(_baseline, above);
            below = Math.Max(below, child.DesiredSize.Height - above);
        }
        return new Windows.Foundation.Size(width, _baseline + below);
    }

    protected override Windows.Foundation.Size ArrangeOverride(Windows.Foundation.Size final)
    {
        var x = 0d;
        foreach (var child in Children)
        {
            if (child.Visibility == Visibility.Collapsed) continue;
            // Each child's top is set so that its own baseline point lands on the shared baseline.
            // For example, with the baseline at 120 and a dot whose 'above' is 14.25, the dot's
            // top goes at 105.75.
            child.Arrange(new Windows.Foundation.Rect(x, _baseline - Above(child),
                                                      child.DesiredSize.Width, child.DesiredSize.Height));
            x += child.DesiredSize.Width;
        }
        return final;
    }
}
