namespace QuasaLor.Core.Disk;

/// <summary>
/// A pure sunburst layout: a tree in, wedges out. There's no drawing here — just
/// the angle spans of the wedges.
/// </summary>
public static class SunburstLayout
{
    /// <summary>How many rings there are around the center.</summary>
    public const int Rings = 3;

    /// <summary>
    /// The wedges of the focus folder's subtree. Every wedge is one folder or file at
    /// a given depth: its parent's angle span is split among its children in
    /// proportion to their size, from the 12 o'clock "origin" clockwise. Only those
    /// at or over the minimum angle are kept.
    /// </summary>
    public static IReadOnlyList<SunburstSegment> Segments(
        DiskNode focus,
        double minimumAngle = 0.002
    )
    {
        var segments = new List<SunburstSegment>();

        void Walk(DiskNode node, int depth, double start, double end)
        {
            // A zero-size node would divide by zero below; past the third ring nothing is laid
            // out.
            if (depth > Rings || node.Size <= 0)
            {
                return;
            }

            var angle = start;
            foreach (var child in node.Children)
            {
                // The child's share of the parent's span: a child at a quarter of a 2π parent gets
                // π/2.
                var span = (end - start) * child.Size / node.Size;
                if (span >= minimumAngle)
                {
                    segments.Add(new SunburstSegment(child, depth, angle, angle + span));
                    // Only kept directories recurse, so a hidden folder hides its whole subtree.
                    if (child.IsDirectory)
                    {
                        Walk(child, depth + 1, angle, angle + span);
                    }
                }
                // The angle advances even for a dropped wedge, so its siblings keep their true
                // positions and a gap is left.
                angle += span;
            }
        }

        // Depth 1 is the innermost ring; the focus itself is the center, not a wedge.
        Walk(focus, 1, 0, 2 * Math.PI);
        return segments;
    }
}

/// <summary>
/// One colored wedge: a folder or file at a given depth, with its angle span.
/// Depth 1 is the innermost ring, 3 the outermost.
/// </summary>
public sealed record SunburstSegment(DiskNode Node, int Depth, double Start, double End)
{
    /// <summary>Whether a given angle (in radians) falls into this wedge's span, which starts at the 12 o'clock origin (angle 0) and runs clockwise.</summary>
    public bool Contains(double angle) => angle >= Start && angle < End;
}

/// <summary>
/// What's hit by a point somewhere in the sunburst.
/// <list type="bullet">
/// <item><see cref="Center"/> — the disc at the center.</item>
/// <item><see cref="Arc"/> — one wedge.</item>
/// <item><see cref="Nothing"/> — anywhere else.</item>
/// </list>
/// </summary>
public abstract record SunburstHit
{
    public sealed record Center : SunburstHit;

    public sealed record Arc(SunburstSegment Segment) : SunburstHit;

    public sealed record Nothing : SunburstHit;
}

/// <summary>
/// The drawing geometry: how big the rings are on a diameter of
/// <paramref name="Diameter"/> and which wedge a click at a given coordinate falls on.
/// The X and Y on the hit test are in the same coordinate system as the drawing, with
/// the origin in the top left corner of the drawing area.
/// </summary>
/// <remarks>
/// The radii are proportions of the diameter, so the chart keeps the same ratios
/// through a resize. Wedges whose middle arc is shorter than the minimum arc
/// are neither visible nor hit.
/// </remarks>
public readonly record struct SunburstGeometry(double Diameter)
{
    /// <summary>The empty gap between two rings.</summary>
    public const double RingGap = 7;

    /// <summary>The gap between wedges inside one ring.</summary>
    public const double ArcGap = 1.6;

    /// <summary>The minimum arc length of a visible wedge, also the inset of a wedge from its ring's edges.</summary>
    public const double MinimumArc = 3.5;

    /// <summary>The radius of the chart, with room kept for the outer arc's stroke.</summary>
    public double OuterRadius => Math.Max(Diameter / 2 - 4, 1);

    /// <summary>The radius of the empty center the rings grow around: a proportion of the chart, so the proportions don't shift when it's resized.</summary>
    public double InnerRadius => OuterRadius * 0.353;

    /// <summary>The width of one ring: the space between the two radii split evenly among the rings.</summary>
    public double RingWidth => (OuterRadius - InnerRadius) / SunburstLayout.Rings;

    /// <summary>One wedge's radial extent: its ring, inset by the minimum arc on both sides.</summary>
    public (double Inner, double Outer) Radii(int depth) =>
        (
            InnerRadius + (depth - 1) * RingWidth + MinimumArc,
            InnerRadius + depth * RingWidth - MinimumArc
        );

    /// <summary>The radius of the disc at the center.</summary>
    public double DiscRadius => OuterRadius * 0.3;

    /// <summary>Whether a wedge is wide enough to draw and be pointed at: its middle arc must be at least as long as the minimum arc.</summary>
    public bool IsVisible(SunburstSegment segment)
    {
        var (inner, outer) = Radii(segment.Depth);
        var radius = (inner + outer) / 2;
        // Arc length is angle times radius: 0.01 rad at radius 350 is 3.5, just visible.
        return (segment.End - segment.Start) * radius >= MinimumArc;
    }

    /// <summary>The wedge hit by a point, among the given segments — or the center, or nothing.</summary>
    public SunburstHit Hit(double x, double y, IEnumerable<SunburstSegment> segments)
    {
        var dx = x - Middle;
        var dy = y - Middle;
        var distance = Math.Sqrt(dx * dx + dy * dy);
        // The disc is tested first; it is smaller than the inner radius (0.3 against 0.353 of the
        // outer), so the ring between them hits nothing.
        if (distance < DiscRadius)
        {
            return new SunburstHit.Center();
        }
        if (distance < InnerRadius || distance > OuterRadius)
        {
            return new SunburstHit.Nothing();
        }

        // The clamp keeps a point exactly on the outer radius in the third ring instead of a
        // fourth.
        var depth = Math.Min(
            (int)((distance - InnerRadius) / RingWidth) + 1,
            SunburstLayout.Rings
        );
        // The y axis points down on screen and the origin is up: 12 o'clock is angle 0.
        var angle = Math.Atan2(dx, -dy);
        // Atan2 returns −π to π; shifting negatives by 2π matches the wedges' 0 to 2π range.
        if (angle < 0)
        {
            angle += 2 * Math.PI;
        }

        // A struct's this can't be captured in a lambda, so a copy is taken.
        var geometry = this;
        // Invisible wedges are skipped so a click never lands on something not drawn; points in
        // the inset between rings fall through to nothing.
        var segment = segments.FirstOrDefault(segment =>
            segment.Depth == depth && segment.Contains(angle) && geometry.IsVisible(segment)
        );
        return segment is null ? new SunburstHit.Nothing() : new SunburstHit.Arc(segment);
    }

    /// <summary>The center coordinate of the drawing; the X and Y on the hit test are in the same origin-in-the-corner system.</summary>
    public double Middle => Diameter / 2;
}
