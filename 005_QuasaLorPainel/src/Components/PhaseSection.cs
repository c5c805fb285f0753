using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace QuasaLor.Painel.Components;

// The framed, scrollable surface every phase card introduces. The frame's paint is set in
// Refresh, so it follows the current palette.
public sealed class PhaseSection : PainelView
{
    private readonly Border _face = new()
    {
        BorderThickness = new Thickness(1),
        CornerRadius = new CornerRadius(18),
        Padding = new Thickness(44, 36, 44, 36),
    };

    public PhaseSection(FrameworkElement content, bool scrolls = true)
    {
        // With scrolls off, the content is placed as is and must fit the frame on its own.
        _face.Child = scrolls ? FillOrScroll.Make(content) : content;
        Content = _face;
        Refresh();
    }

    public override void Refresh()
    {
        // Brushes are looked up again on each refresh so a palette change repaints the frame.
        _face.Background = PainelBrushes.Brush(P.Deep);
        _face.BorderBrush = PainelBrushes.Brush(P.Border);
    }
}
