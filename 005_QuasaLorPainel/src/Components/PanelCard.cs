using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace QuasaLor.Painel.Components;

/// <summary>A panel container: the panel background with a one pixel border, stroked in the accent color when accented. The corner radius is fixed at construction; the padding scales with the metric.</summary>
public sealed partial class PanelCard : PainelView
{
    private readonly Border _border = new() { BorderThickness = new(1) };
    private readonly bool _accented;
    private readonly Thickness _padding;

    public PanelCard(UIElement body, bool accented = false, double radius = 14, Thickness? padding = null)
    {
        _accented = accented;
        // The padding is stored unscaled so each refresh rescales it from the original values
        // rather than compounding earlier scaling.
        _padding = padding ?? new(18, 16, 18, 16);
        _border.CornerRadius = new(radius);
        _border.Child = body;
        Content = _border;
        Refresh();
    }

    public override void Refresh()
    {
        double M(double v) => PainelContext.Metric(v);
        _border.Background = PainelBrushes.Brush(PainelView.P.Panel);
        _border.BorderBrush = PainelBrushes.Brush(_accented ? PainelView.P.Accent : PainelView.P.Border);
        // With the default padding and a metric that doubles values, this gives 36, 32, 36, 32.
        _border.Padding = new(M(_padding.Left), M(_padding.Top), M(_padding.Right), M(_padding.Bottom));
    }
}
