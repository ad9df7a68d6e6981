/*
 * Tests BaseSnap and the grid marker point. Targets collects the segments and corners of a wall,
 * its holes and its layout joints. Snap then prefers, within a radius, a vertex over a crossing of
 * two segments, and a crossing over a point on a segment. HandleAngle rounds a handle's direction
 * to a step, and MarkerPoint and GridLattice.NodeInside move a grid origin onto a node inside the
 * outline.
 */
using static LayoutHelper.Layout.Tests.Fixtures;

namespace LayoutHelper.Layout.Tests;

public class SnapTests
{
    [Fact]
    public void Snap_PrefersAVertexThenACrossingThenALine()
    {
        var project = LayoutProject.CreateNew();
        var wall = Wall(project, 2000, 1000);
        wall.Holes.Add(new LayoutHoleItem { Outline = Rect(500, 200, 800, 400) });
        // A joint-only layout with a joint every 1000 mm along U gives extra segments to snap to.
        var layout = LayoutEngine.Run(wall.ToSurface(), new LayoutMaterialSpec { Kind = LayoutKind.JointOnly, JointPitchU = 1000 }, new LayoutRule());

        var (segments, corners) = BaseSnap.Targets(wall, [layout]);
        // Four wall corners plus four hole corners.
        Assert.Equal(8, corners.Count);
        // Four wall edges, four hole edges and one segment for each joint.
        Assert.Equal(4 + 4 + layout.Joints.Count, segments.Count);

        // (505, 195) is about 7 from the hole corner (500, 200), which is within the radius of 10.
        Assert.Equal(new SnapHit(new Pt(500, 200), "頂点"), BaseSnap.Snap(new Pt(505, 195), 10, segments, corners));
        // The joint at x 1000 crosses the top edge at (1000, 1000).
        Assert.Equal(new SnapHit(new Pt(1000, 1000), "交点"), BaseSnap.Snap(new Pt(1004, 996), 10, segments, corners));
        // This point is 6 from the joint at x 1000 and has no vertex or crossing nearby, so it
        // snaps onto the line.
        Assert.Equal(new SnapHit(new Pt(1000, 600), "線上"), BaseSnap.Snap(new Pt(1006, 600), 10, segments, corners));
        // Nothing lies within 10 of (1300, 600); the nearest joint is 300 away.
        Assert.Null(BaseSnap.Snap(new Pt(1300, 600), 10, segments, corners));
    }

    [Fact]
    public void HandleAngle_RoundsToTheStepWithinAFullTurn()
    {
        var o = new Pt(0, 0);
        Assert.Equal(30, BaseSnap.HandleAngle(o, new Pt(100, 57), coarse: false));   // 29.7°
        Assert.Equal(30, BaseSnap.HandleAngle(o, new Pt(100, 50), coarse: true));    // 26.6°
        // Straight down gives 270 rather than -90, so results stay within one full turn.
        Assert.Equal(270, BaseSnap.HandleAngle(o, new Pt(0, -10), coarse: true));
        // A tiny negative angle rounds to 0, not to 360.
        Assert.Equal(0, BaseSnap.HandleAngle(o, new Pt(100, -0.5), coarse: false));
    }

    [Fact]
    public void MarkerPoint_MovesAGridOriginOutsideTheOutlineOntoANodeInside()
    {
        var outline = Rect(0, 0, 3000, 1820);
        var surface = new LayoutSurface { Outline = outline };
        var spec = new LayoutMaterialSpec { Kind = LayoutKind.Panel, PieceWidth = 910, PieceHeight = 1820 };

        // A base point half a panel left of the outline puts the grid origin outside it.
        var layout = LayoutEngine.Run(surface, spec, new LayoutRule { BaseU = AxisBaseMode.Point, BasePoint = new Pt(-455, 0) });
        Assert.Equal(new Pt(-455, 0), layout.GridOrigin);
        // The marker moves one panel width, -455 + 910, to the first node inside.
        Assert.Equal(new Pt(455, 0), layout.MarkerPoint(outline));

        var inside = LayoutEngine.Run(surface, spec, new LayoutRule());
        Assert.Equal(new Pt(0, 0), inside.MarkerPoint(outline));
        // A layout with no grid has no marker.
        Assert.Null(new LayoutResult().MarkerPoint(outline));
        // With two parallel step vectors, the point comes back unchanged.
        Assert.Equal(new Pt(-5, -5), GridLattice.NodeInside(new Pt(-5, -5), new Pt(1, 0), new Pt(2, 0), outline));
    }
}
