/*
 * Checks Geo's polygon, segment and polyline helpers on a 10×10 square and on an L made by cutting
 * a 2×2 notch from a 4×4 square. The asserts show winding leaving results unchanged and points on
 * or just off the boundary counting as inside. Degenerate input gives an empty result, null or
 * double.MaxValue.
 */
using static LayoutHelper.Layout.Tests.Fixtures;

namespace LayoutHelper.Layout.Tests;

public class GeoTests
{
    private static readonly List<Pt> Square = Rect(0, 0, 10, 10);
    private static readonly List<Pt> L = [new(0, 0), new(4, 0), new(4, 2), new(2, 2), new(2, 4), new(0, 4)];

    [Fact]
    public void Clip_AndArea_WorkForEitherWindingAndKeepTheBoundary()
    {
        List<Pt> clockwise = [new(5, 5), new(5, 15), new(15, 15), new(15, 5)];
        // The clockwise square overlaps the first one in a 5×5 corner, area 25.
        Assert.Equal(25, Geo.PolygonArea(Geo.ClipByConvex(Square, clockwise)), 9);
        Assert.Equal(100, Geo.PolygonArea(Geo.ClipByConvex(Square, Square)), 9);
        // Clipping a square by itself keeps its four corners, with no repeats.
        Assert.Equal(4, Geo.ClipByConvex(Square, Square).Count);
        Assert.Empty(Geo.ClipByConvex(Square, Rect(20, 20, 30, 30)));
        // 16 − 4 = 12 for the L either way round; its perimeter is 4 + 2 + 2 + 2 + 2 + 4 = 16.
        Assert.Equal(12, Geo.PolygonArea(L));
        Assert.Equal(12, Geo.PolygonArea(Enumerable.Reverse(L).ToList()));
        Assert.Equal(16, Geo.PolygonPerimeter(L));

        // Only vertex 3, (2,2), turns the other way; reversing the list keeps its sign, -1, at its
        // new index 2.
        Assert.Equal([1, 1, 1, -1, 1, 1], Enumerable.Range(0, 6).Select(i => Geo.CornerTurn(L, i)));
        Assert.Equal(-1, Geo.CornerTurn(Enumerable.Reverse(L).ToList(), 2));
        Assert.True(Geo.PolygonsOverlap(Square, Rect(2, 2, 3, 3)));   // nested, no edge crossing
        Assert.False(Geo.PolygonsOverlap(Square, Rect(11, 0, 12, 1)));
        Assert.Equal(Rect(0, 0, 10, 10), Geo.Normalize([new(0, 10), new(10, 10), new(10, 0), new(0, 0)]));
        Assert.Equal(new Pt(5, 5), Geo.Centroid(Square));
        // Three points in a line have no area but still give (1,0), the middle of them.
        Assert.Equal(new Pt(1, 0), Geo.Centroid([new(0, 0), new(1, 0), new(2, 0)]));
    }

    [Fact]
    public void Contains_AndDistances_CountTheBoundaryAsInside()
    {
        Assert.True(Geo.Contains(L, new Pt(1, 3)));
        Assert.False(Geo.Contains(L, new Pt(3, 3)));   // in the notch
        Assert.True(Geo.Contains(L, new Pt(2, 3)));
        // 0.04 beyond the edge at x = 2 still counts as inside; 0.1 does not.
        Assert.True(Geo.Contains(L, new Pt(2.04, 3)));
        Assert.False(Geo.Contains(L, new Pt(2.1, 3)));
        Assert.False(Geo.Contains([new(0, 0), new(1, 1)], new Pt(0, 0)));

        Assert.Equal(0, Geo.DistanceToPolygon(Square, new Pt(5, 5)));
        Assert.Equal(5, Geo.DistanceToBoundary(Square, new Pt(5, 5)));
        // (13,14) is 3 right of and 4 above the corner (10,10), so 5.
        Assert.Equal(5, Geo.DistanceToPolygon(Square, new Pt(13, 14)));
        Assert.Equal(double.MaxValue, Geo.DistanceToPolygon([new(0, 0)], new Pt(1, 1)));
        Assert.Equal(5, Geo.DistanceToSegment(new Pt(13, 4), new Pt(0, 0), new Pt(10, 0)));
        Assert.Equal(new Pt(2, 2), Geo.ClosestOnSegment(new Pt(9, 9), new Pt(2, 2), new Pt(2, 2)));
        // (20,3) lies past the segment's end, so the parameter stops at 1.
        Assert.Equal(1, Geo.ParameterOnSegment(new Pt(20, 3), new Pt(0, 0), new Pt(10, 0)));

        Assert.Equal(0.5, Geo.SegmentIntersectionParam(new Pt(0, 0), new Pt(10, 0), new Pt(5, -5), new Pt(5, 5)));
        // A crossing at the very end still counts, at 1.
        Assert.Equal(1, Geo.SegmentIntersectionParam(new Pt(0, 0), new Pt(10, 0), new Pt(10, 0), new Pt(10, 5)));
        Assert.Null(Geo.SegmentIntersectionParam(new Pt(0, 0), new Pt(10, 0), new Pt(0, 1), new Pt(10, 1)));
        Assert.Null(Geo.SegmentIntersectionParam(new Pt(0, 0), new Pt(10, 0), new Pt(11, -5), new Pt(11, 5)));
        // Each line is a point and a direction: y = 0 and the vertical through x = 20 meet at
        // (20,0); parallel directions give null.
        Assert.Equal(new Pt(20, 0), Geo.LineIntersection(new Pt(0, 0), new Pt(1, 0), new Pt(20, 5), new Pt(0, 1)));
        Assert.Null(Geo.LineIntersection(new Pt(0, 0), new Pt(1, 0), new Pt(0, 5), new Pt(2, 0)));
        Assert.Equal(90, Geo.AngleDeg(new Pt(1, 1), new Pt(1, 5)));

        // Parallel segments 5 apart overlap over their common 300; 25 apart, or at an angle, they
        // give 0.
        Assert.Equal(300, Geo.OverlapLength(new Pt(0, 0), new Pt(300, 0), new Pt(-30, 5), new Pt(400, 5)));
        Assert.Equal(0, Geo.OverlapLength(new Pt(0, 0), new Pt(300, 0), new Pt(-30, 25), new Pt(400, 25)));
        Assert.Equal(0, Geo.OverlapLength(new Pt(0, 0), new Pt(300, 0), new Pt(0, 0), new Pt(300, 30)));
        // The edge runs from (10,0) back to (0,0), yet its midpoint (5,0) still moves 2 into the
        // square.
        Assert.Equal(new Pt(5, 2), Geo.InwardFrom(Square, new Pt(10, 0), new Pt(0, 0), 2));
    }

    [Fact]
    public void Polylines_AreWalkedOffsetAndCutByAPolygon()
    {
        List<Pt> path = [new(0, 0), new(10, 0), new(10, 10)];
        Assert.Equal(20, Geo.PolylineLength(path));
        // (12,5) is 2 from the second segment, 5 along it, so 10 + 5 = 15 along the path.
        Assert.Equal((15, 2), Geo.ClosestOnPolyline(path, new Pt(12, 5)));
        Assert.Equal((0, double.MaxValue), Geo.ClosestOnPolyline([], new Pt(1, 1)));
        // 15 along is halfway along segment 1; a length past the end stops at its end, and one
        // before the start at 0.
        Assert.Equal((1, 0.5), Geo.WalkPolyline(path, 15));
        Assert.Equal((1, 1.0), Geo.WalkPolyline(path, 100));
        Assert.Equal((0, 0), Geo.WalkPolyline(path, -1));

        var offset = Geo.OffsetPolyline(path, 1).Select(p => new Pt(Math.Round(p.X, 9), Math.Round(p.Y, 9)));
        // The offset lies to the left of the walk, and its two legs meet at (9,1).
        Assert.Equal([new(0, 1), new(9, 1), new(9, 10)], offset);
        // Turning straight back, the turn keeps (10,1) and the return leg ends at y = -1.
        Assert.Equal([new(0, 1), new(10, 1), new(0, -1)], Geo.OffsetPolyline([new(0, 0), new(10, 0), new(0, 0)], 1));
        Assert.Empty(Geo.OffsetPolyline([new(0, 0), new(0.01, 0)], 1));

        // A line across the square keeps only its two pieces outside it.
        var outside = Geo.PolylineOutside([new(-5, 5), new(15, 5)], Square);
        Assert.Equal(2, outside.Count);
        Assert.Equal([new(-5, 5), new(0, 5)], outside[0]);
        Assert.Equal([new(10, 5), new(15, 5)], outside[1]);
    }
}
