/*
 * Provides two custom layout panels. TwoColumns places its children side by side once the width
 * reaches a scaled threshold and stacks them vertically below it. CardGrid packs children into
 * rows of four, three or two equal columns. In both panels, the measure and arrange passes
 * recompute the same column decision from the width they are handed. The arrange pass reuses each
 * child's DesiredSize from measure.
 */
namespace QuasaLor.App.Shell;

using QuasaLor.Painel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;

/// <summary>
/// Lays panels side by side in equal columns once the content area reaches
/// Threshold. Below it they stack instead, in order, start aligned.
/// </summary>
internal sealed class TwoColumns : Panel
{
    public double Threshold { get; init; } = 760;
    public double Spacing { get; init; } = 14;

    /// <summary>
    /// The threshold is scaled by Metric, but Spacing is used unscaled everywhere.
    /// </summary>
    private bool Beside(double width) => width >= PainelContext.Metric(Threshold);

    protected override Size MeasureOverride(Size available)
    {
        var beside = Beside(available.Width);
        var column = beside ? (available.Width - Spacing) / 2 : available.Width;
        var natural = 0.0;

        foreach (UIElement child in Children)
        {
            child.Measure(new Size(column, double.PositiveInfinity));
            // Side by side, the height is the tallest child. Stacked, the heights add up, each
            // followed by one spacing.
            natural = beside ? Math.Max(natural, child.DesiredSize.Height) : natural + child.DesiredSize.Height + Spacing;
        }

        // The trailing spacing after the last stacked child is removed. With no children, 0 − 14
        // is clamped to 0.
        return new Size(available.Width, beside ? natural : Math.Max(0, natural - Spacing));
    }

    protected override Size ArrangeOverride(Size final)
    {
        if (Beside(final.Width))
        {
            var column = (final.Width - Spacing) / 2;

            for (var index = 0; index < Children.Count; index++)
            {
                // Each child gets the full final height, not just its own desired height.
                Children[index].Arrange(new Rect(index * (column + Spacing), 0, column, final.Height));
            }

            return final;
        }

        var top = 0.0;

        foreach (UIElement child in Children)
        {
            // In stacked mode each child gets the full width but only its measured height.
            child.Arrange(new Rect(0, top, final.Width, child.DesiredSize.Height));
            top += child.DesiredSize.Height + Spacing;
        }

        return final;
    }
}

/// <summary>
/// Lays equal-width cards in as many columns as fit a 200 DIP least card —
/// four across when there is room, then three, otherwise two — each row as
/// tall as its tallest card, 12 DIP gaps either way, with spare height
/// shared among the rows.
/// </summary>
internal sealed class CardGrid : Panel
{
    private const double LeastCard = 200;
    private const double Gap = 12;

    private int Columns(double width)
    {
        foreach (var columns in new[] { 4, 3 })
        {
            // LeastCard is scaled but Gap is not. At scale 1, a width of 860 fits four columns (4
            // × 200 + 36 = 836). A width of 700 fits only three (624).
            if (columns * PainelContext.Metric(LeastCard) + (columns - 1) * Gap <= width)
            {
                return columns;
            }
        }

        // Two is the floor, so below 412 the cards shrink under the 200 minimum.
        return 2;
    }

    protected override Size MeasureOverride(Size available)
    {
        var columns = Columns(available.Width);
        var width = (available.Width - (columns - 1) * Gap) / columns;
        var height = 0.0;

        // Children are walked one row at a time; the last row may hold fewer than the column
        // count.
        for (var row = 0; row < Children.Count; row += columns)
        {
            var tallest = 0.0;

            for (var index = row; index < Math.Min(row + columns, Children.Count); index++)
            {
                Children[index].Measure(new Size(width, double.PositiveInfinity));
                tallest = Math.Max(tallest, Children[index].DesiredSize.Height);
            }

            // A gap is added before every row except the first.
            height += tallest + (row > 0 ? Gap : 0);
        }

        return new Size(available.Width, height);
    }

    protected override Size ArrangeOverride(Size final)
    {
        var columns = Columns(final.Width);
        var width = (final.Width - (columns - 1) * Gap) / columns;
        var rowHeights = new List<double>();

        for (var row = 0; row < Children.Count; row += columns)
        {
            rowHeights.Add(Children.Skip(row).Take(columns).Max(child => child.DesiredSize.Height));
        }

        // Leftover height is split evenly across the rows. For rows of 200 and 180 in 500, that is
        // (500 − 380 − 12) / 2 = 54 extra each. If the content overflows, the spare is 0.
        var spare = Math.Max(0, final.Height - rowHeights.Sum() - (rowHeights.Count - 1) * Gap) / rowHeights.Count;
        var top = 0.0;

        for (var row = 0; row < rowHeights.Count; row++)
        {
            for (var column = 0; column < columns && row * columns + column < Children.Count; column++)
            {
                Children[row * columns + column].Arrange(
                    new Rect(column * (width + Gap), top, width, rowHeights[row] + spare));
            }

            // Each row advances by its stretched height plus one gap.
            top += rowHeights[row] + spare + Gap;
        }

        return final;
    }
}
