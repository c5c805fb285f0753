using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace QuasaLor.Painel.Components;

// Key actions stay side by side while the window allows it; once they no longer fit they
// stack, so neither label is truncated at condensed.
public sealed class KeyRow : Panel
{
    private const double Spacing = 12;
    private bool _stacked;

    protected override Windows.Foundation.Size MeasureOverride(Windows.Foundation.Size available)
    {
        var unbounded = new Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity);
        double sideBySide = 0, tallest = 0, stackedHeight = 0;
        foreach (UIElement child in Children)
        {
            // Children are measured unbounded so their natural widths decide whether the row must
            // stack; three keys of 100 with two gaps of 12 need 324.
            child.Measure(unbounded);
            sideBySide += child.DesiredSize.Width;
            // The tallest child is the row height when keys sit side by side.
            tallest = Math.Max(tallest, child.DesiredSize.Height);
            stackedHeight += child.DesiredSize.Height;
        }
        sideBySide += Spacing * Math.Max(Children.Count - 1, 0);
        // An infinite available width never stacks.
        _stacked = sideBySide > available.Width;
        return _stacked
            ? new Windows.Foundation.Size(available.Width, stackedHeight + Spacing * Math.Max(Children.Count - 1, 0))
            : new Windows.Foundation.Size(double.IsInfinity(available.Width) ? sideBySide : available.Width, tallest);
    }

    protected override Windows.Foundation.Size ArrangeOverride(Windows.Foundation.Size final)
    {
        double offset = 0;
        for (int i = 0; i < Children.Count; i++)
        {
            UIElement child = Children[i];
            if (_stacked)
            {
                // Stacked keys each take the full width, one above another with 12 between them.
                child.Arrange(new Windows.Foundation.Rect(0, offset, final.Width, child.DesiredSize.Height));
                offset += child.DesiredSize.Height + Spacing;
            }
            else
            {
                // The last key takes the remaining width. A lone key that keeps its natural
                // width in a card this wide is a small thing pinned to its left edge.
                double w = i == Children.Count - 1 ? Math.Max(final.Width - offset, 0) : child.DesiredSize.Width;
                // Side by side, every key is as tall as the row.
                child.Arrange(new Windows.Foundation.Rect(offset, 0, w, final.Height));
                offset += w + Spacing;
            }
        }
        return final;
    }
}

// Holds a single element at a base width, rescaled through PainelContext on every refresh.
public sealed class ScaledWidth : PainelView
{
    private double _width;

    public ScaledWidth(FrameworkElement content, double width)
    {
        _width = width;
        Content = content;
        Refresh();
    }

    public double Base { set { _width = value; Refresh(); } }

    /// <summary>
    /// Width and MaxWidth are both set so the element cannot grow past the scaled base width.
    /// </summary>
    public override void Refresh() => MaxWidth = Width = PainelContext.Metric(_width);
}
