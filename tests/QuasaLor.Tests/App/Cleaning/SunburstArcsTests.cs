using QuasaLor.App.Channels;
using QuasaLor.Core.Disk;

namespace QuasaLor.Tests;

public class SunburstArcsTests
{
    private static readonly SunburstGeometry Geometry = new(640);

    private static DiskNode File(string path, long size) => new(path, path[(path.LastIndexOf('\\') + 1)..], size, false);

    private static DiskNode Folder(string path, long size, params DiskNode[] children) =>
        new(path, path[(path.LastIndexOf('\\') + 1)..], size, true, children.Sum(child => child.ItemCount), children: DiskNode.Sorted(children));

    private static double Distance((double X, double Y) a, (double X, double Y) b) => Math.Sqrt(Math.Pow(a.X - b.X, 2) + Math.Pow(a.Y - b.Y, 2));

    [Fact]
    public void EveryDrawnWedgeLiesWhereAClickFindsItAndNeighboursKeepTheGap()
    {
        var tree = Folder(@"C:\Data", 100_000,
            Folder(@"C:\Data\A", 60_000, File(@"C:\Data\A\a1.bin", 45_000), File(@"C:\Data\A\a2.bin", 15_000)),
            File(@"C:\Data\b.iso", 30_000),
            File(@"C:\Data\c.mp4", 10_000));
        var segments = SunburstLayout.Segments(tree).Where(Geometry.IsVisible).ToList();

        foreach (var segment in segments)
        {
            var outline = SunburstArcs.Outline(Geometry, segment);
            // The corners sit on the ring's own radii.
            Assert.Equal(outline.Outer, Distance(outline.OuterStart, (Geometry.Middle, Geometry.Middle)), 9);
            Assert.Equal(outline.Inner, Distance(outline.InnerEnd, (Geometry.Middle, Geometry.Middle)), 9);
            // The middle of the drawn wedge is where the hit test finds this same wedge.
            var middle = SunburstArcs.PointAt(Geometry.Middle, (outline.Inner + outline.Outer) / 2, (segment.Start + segment.End) / 2);
            var hit = Assert.IsType<SunburstHit.Arc>(Geometry.Hit(middle.X, middle.Y, segments));
            Assert.Same(segment, hit.Segment);
        }

        // A folder and its neighbour on the first ring: the gap is one width at both edges.
        var first = SunburstArcs.Outline(Geometry, segments.First(segment => segment.Node.Name == "A"));
        var second = SunburstArcs.Outline(Geometry, segments.First(segment => segment.Node.Name == "b.iso"));
        Assert.Equal(SunburstGeometry.ArcGap, Distance(first.OuterEnd, second.OuterStart), 3);
        Assert.Equal(SunburstGeometry.ArcGap, Distance(first.InnerEnd, second.InnerStart), 3);
    }

    [Theory]
    [InlineData(2.0, false, false)]
    [InlineData(4.0, true, true)]
    // Just over half a turn at the outer edge, under it at the inner edge, which loses more to the gap.
    [InlineData(double.NaN, true, false)]
    public void EachEdgeIsALargeArcOnlyWhenItSpansMoreThanHalfATurn(double span, bool outerLarge, bool innerLarge)
    {
        var (inner, outer) = Geometry.Radii(2);
        if (double.IsNaN(span))
        {
            span = Math.PI + SunburstGeometry.ArcGap / 2 * (1 / inner + 1 / outer);
        }

        var outline = SunburstArcs.Outline(Geometry, new SunburstSegment(File(@"C:\x", 1), 2, 1, 1 + span));

        Assert.Equal(outerLarge, outline.OuterIsLarge);
        Assert.Equal(innerLarge, outline.InnerIsLarge);
    }

    [Fact]
    public void AWedgeNarrowerThanTheGapShrinksToItsMiddleInsteadOfTurningInsideOut()
    {
        var outline = SunburstArcs.Outline(Geometry, new SunburstSegment(File(@"C:\x", 1), 1, 1, 1.001));
        var middle = SunburstArcs.PointAt(Geometry.Middle, outline.Outer, 1.0005);

        Assert.Equal(middle.X, outline.OuterStart.X, 9);
        Assert.Equal(middle.X, outline.OuterEnd.X, 9);
        Assert.False(outline.OuterIsLarge);
    }
}
