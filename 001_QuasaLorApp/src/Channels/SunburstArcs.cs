using System;
using QuasaLor.Core.Disk;

namespace QuasaLor.App.Channels;

/// <summary>The four corners of one wedge and the two radii its edges run along, in the drawing's
/// origin-in-the-corner coordinates. The outer edge runs clockwise from OuterStart to OuterEnd and
/// the inner edge back from InnerEnd to InnerStart; each is flagged large when it spans more than
/// half a turn.</summary>
internal readonly record struct WedgeOutline(
    (double X, double Y) OuterStart,
    (double X, double Y) OuterEnd,
    (double X, double Y) InnerEnd,
    (double X, double Y) InnerStart,
    double Inner,
    double Outer,
    bool OuterIsLarge,
    bool InnerIsLarge);

/// <summary>Where the wedges of the sunburst lie: the pure geometry under the drawn arcs.</summary>
internal static class SunburstArcs
{
    /// <summary>
    /// A point at an angle and a radius from the middle. Angle 0 is 12 o'clock and angles grow
    /// clockwise, with y pointing down, the same convention as <see cref="SunburstGeometry.Hit"/>.
    /// </summary>
    public static (double X, double Y) PointAt(double middle, double radius, double angle) =>
        (middle + radius * Math.Sin(angle), middle - radius * Math.Cos(angle));

    /// <summary>The outline of one wedge, on its ring, with the gap between wedges taken off both ends.</summary>
    public static WedgeOutline Outline(SunburstGeometry geometry, SunburstSegment segment)
    {
        (double inner, double outer) = geometry.Radii(segment.Depth);
        double span = segment.End - segment.Start;

        // Half the gap comes off each end, as an angle at each edge's own radius, so the gap
        // between two neighbours keeps one width from the inner edge to the outer one. It never
        // takes more than half the span, so an end never crosses the other.
        double Trim(double radius) => Math.Min(SunburstGeometry.ArcGap / 2 / radius, span / 2);

        double outerTrim = Trim(outer);
        double innerTrim = Trim(inner);
        return new WedgeOutline(
            PointAt(geometry.Middle, outer, segment.Start + outerTrim),
            PointAt(geometry.Middle, outer, segment.End - outerTrim),
            PointAt(geometry.Middle, inner, segment.End - innerTrim),
            PointAt(geometry.Middle, inner, segment.Start + innerTrim),
            inner,
            outer,
            span - 2 * outerTrim > Math.PI,
            span - 2 * innerTrim > Math.PI);
    }
}
