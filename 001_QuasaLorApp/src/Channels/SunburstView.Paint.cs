using QuasaLor.Core.Disk;
using QuasaLor.Painel;
using Microsoft.UI.Xaml.Media;
using Path = Microsoft.UI.Xaml.Shapes.Path;

namespace QuasaLor.App.Channels;

/// <summary>The drawing half of the sunburst: one shape per wedge, and its colours for what the
/// channel points at and what it has marked.</summary>
internal sealed partial class SunburstView
{
    /// <summary>How much each ring out loses of the one inside it, so depth reads without labels.</summary>
    private const double RingFade = 0.22;

    /// <summary>What an arc keeps of its opacity while another part of the map is highlighted.</summary>
    private const double Dimmed = 0.35;

    /// <summary>
    /// The annular sector of one wedge: along the outer edge clockwise, in to the inner edge, back
    /// along it and closed. The shape takes no hits; the canvas answers them through the geometry.
    /// </summary>
    private Path Arc(SunburstSegment segment)
    {
        WedgeOutline outline = SunburstArcs.Outline(Geometry, segment);
        PathFigure figure = new()
        {
            StartPoint = ToPoint(outline.OuterStart),
            IsClosed = true,
            IsFilled = true,
        };
        figure.Segments.Add(new ArcSegment
        {
            Point = ToPoint(outline.OuterEnd),
            Size = new Windows.Foundation.Size(outline.Outer, outline.Outer),
            SweepDirection = SweepDirection.Clockwise,
            IsLargeArc = outline.OuterIsLarge,
        });
        figure.Segments.Add(new LineSegment { Point = ToPoint(outline.InnerEnd) });
        figure.Segments.Add(new ArcSegment
        {
            Point = ToPoint(outline.InnerStart),
            Size = new Windows.Foundation.Size(outline.Inner, outline.Inner),
            SweepDirection = SweepDirection.Counterclockwise,
            IsLargeArc = outline.InnerIsLarge,
        });

        PathGeometry data = new();
        data.Figures.Add(figure);
        return new Path { Data = data, IsHitTestVisible = false };
    }

    private static Windows.Foundation.Point ToPoint((double X, double Y) point) => new(point.X, point.Y);

    /// <summary>
    /// Colours every arc again: folders in the accent, files muted, the "smaller files" remainder
    /// faint and what is marked for removal in the warning colour. With something highlighted, it
    /// and everything drawn inside it stand out, outlined, and the rest of the map dims. The
    /// middle reads what is shown now.
    /// </summary>
    public void Paint()
    {
        _discName.Refresh();
        _discSize.Refresh();
        _discDetail.Refresh();
        DiskNode? highlighted = _channel.Highlighted;
        foreach ((SunburstSegment segment, Path shape) in _arcs)
        {
            DiskNode node = segment.Node;
            // An aggregate has no folder of its own, so highlighting one lights only its own arc.
            bool lit = highlighted is not null && (ReferenceEquals(node, highlighted)
                || !highlighted.IsAggregate && DiskNode.IsInside(node.Path, highlighted.Path));
            Windows.UI.Color color = node.IsAggregate ? P.Faint
                : _channel.IsMarked(node.Path) ? P.Warn
                : node.IsDirectory ? P.Accent
                : P.Muted;

            shape.Fill = PainelBrushes.Brush(color);
            shape.Stroke = lit ? PainelBrushes.Brush(P.Text) : null;
            shape.StrokeThickness = lit ? 1.5 : 0;
            double ringOpacity = 1 - (segment.Depth - 1) * RingFade;
            shape.Opacity = lit ? 1 : highlighted is null ? ringOpacity : ringOpacity * Dimmed;
        }
    }
}
