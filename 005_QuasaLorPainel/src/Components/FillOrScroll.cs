using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace QuasaLor.Painel.Components;

/// <summary>
/// At the interface's minimum width a form cannot be squeezed to fit; below it the window
/// scrolls vertically instead, and the content stretches to at least the viewport's height.
/// </summary>
public static class FillOrScroll
{
    public static ScrollViewer Make(FrameworkElement content)
    {
        // Horizontal scrolling is off, so content is held to the viewport width and only grows
        // downward.
        var scroller = new ScrollViewer { IsTabStop = false, HorizontalScrollMode = ScrollMode.Disabled, Content = content };
        Accessibility.PainelFocus.ScrollsWithKeyboard(scroller);
        // Each resize sets the content's minimum height to the viewport, so short forms fill the
        // page and taller ones scroll.
        scroller.SizeChanged += (_, e) => content.MinHeight = e.NewSize.Height;
        return scroller;
    }
}
