namespace QuasaLor.App.Shell;

using QuasaLor.Painel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

/// <summary>
/// A rounded, outlined background that holds its content with a scaled padding;
/// its fill and edge colors are re-read on every refresh.
/// </summary>
internal sealed class Slab : PainelView
{
    private readonly System.Func<Windows.UI.Color> background;
    private readonly System.Func<Windows.UI.Color>? edge;
    private readonly double padding;
    private readonly Border border = new() { BorderThickness = new Thickness(1) };

    public Slab(UIElement body, System.Func<Windows.UI.Color> background, System.Func<Windows.UI.Color>? edge = null,
        double padding = 32)
    {
        this.background = background;
        this.edge = edge;
        this.padding = padding;
        border.Child = body;
        border.CornerRadius = new CornerRadius(18);
        Content = border;

        Refresh();
    }

    public override void Refresh()
    {
        // Colors come from callbacks and are read again on each refresh, so a theme change shows
        // without rebuilding the slab.
        border.Background = PainelBrushes.Brush(background());
        border.BorderBrush = PainelBrushes.Brush(edge?.Invoke() ?? P.Border);
        // Padding is scaled here each refresh; the 18 corner radius set in the constructor is not.
        border.Padding = new Thickness(PainelContext.Metric(padding));
    }
}
