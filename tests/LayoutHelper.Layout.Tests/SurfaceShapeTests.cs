/*
 * Tests SurfaceShape's vertex editing of a surface outline and how it keeps dependent data in
 * step: the per-edge EdgeKinds, openings, the raw sketch, and the Edge index of walls that stand
 * on a floor through ElevationSource. Inserting a vertex splits an edge and shifts later wall
 * indices up, while removing one merges two edges and shifts them down. A wall that loses its edge
 * gets -1. A triangle refuses any further removal, and SyncEdges pads or trims EdgeKinds to match
 * the edge count.
 */
using static LayoutHelper.Layout.Tests.Fixtures;

namespace LayoutHelper.Layout.Tests;

public class SurfaceShapeTests
{
    /// <summary>A floor with one wall standing on each of its four edges.</summary>
    private static (LayoutProject Project, LayoutSurfaceItem Floor, List<LayoutSurfaceItem> Walls) FloorWithWalls()
    {
        var project = LayoutProject.CreateNew();
        var floor = Wall(project, 4000, 3000);
        floor.Part = SurfacePart.Floor;
        // One kind per edge, in outline order starting from vertex 0.
        floor.EdgeKinds = [EdgeKind.Trim, EdgeKind.OutsideCorner, EdgeKind.None, EdgeKind.InsideCorner];
        var walls = Enumerable.Range(0, 4).Select(e =>
        {
            var wall = Wall(project, 1000, 1000);
            // Wall e stands on floor edge e.
            wall.Elevation = new ElevationSource { FloorId = floor.Id, Edge = e };
            return wall;
        }).ToList();
        return (project, floor, walls);
    }

    [Fact]
    public void Shape_FindsMovesInsertsAndRemovesVertices()
    {
        var (project, floor, walls) = FloorWithWalls();
        // A 200 by 200 opening at (100, 100) on the floor.
        var hole = Openings.Add(floor, new OpeningRect { X = 100, Y = 100, Width = 200, Height = 200 })!;

        // The outline runs (0,0), (4000,0), (4000,3000), (0,3000), so vertex 2 is nearest and edge
        // 1 at x 4000 is 100 away.
        Assert.Equal(2, SurfaceShape.NearestVertex(floor, new Pt(3900, 2900)));
        Assert.Equal(1, SurfaceShape.NearestEdge(floor, new Pt(3900, 1500)));

        // The opening's corner at (100, 100) moves by the same -500.
        SurfaceShape.Move(floor, 0, new Pt(-500, 0), null);
        Assert.Equal(new Pt(-500, 0), floor.Outline[0]);
        Assert.Equal(new Pt(-400, 100), hole.Outline[0]);   // openings follow the surface's corner

        // Splitting edge 1 copies its kind onto the new edge 2, and the walls on edges 2 and 3
        // move to 3 and 4.
        SurfaceShape.Insert(project, floor, 1, new Pt(4000, 1500), null);
        Assert.Equal(5, floor.Outline.Count);
        Assert.Equal([EdgeKind.Trim, EdgeKind.OutsideCorner, EdgeKind.OutsideCorner, EdgeKind.None, EdgeKind.InsideCorner], floor.EdgeKinds);
        Assert.Equal([0, 1, 3, 4], walls.Select(w => w.Elevation!.Edge));

        // Removing the inserted vertex merges edges 1 and 2 again and shifts the walls back down.
        Assert.True(SurfaceShape.Remove(project, floor, 2));   // back to the rectangle
        Assert.Equal([EdgeKind.Trim, EdgeKind.OutsideCorner, EdgeKind.None, EdgeKind.InsideCorner], floor.EdgeKinds);
        Assert.Equal([0, 1, 2, 3], walls.Select(w => w.Elevation!.Edge));
    }

    [Fact]
    public void Remove_ReattachesTheMergedEdgesWallsAndKeepsATriangle()
    {
        var (project, floor, walls) = FloorWithWalls();
        // A four-point raw sketch, so the removal can be checked to drop a point there too.
        floor.Sketch.Raw = Rect(0, 0, 40, 30);

        // Vertex 0 joins edge 3 to edge 0: edge 0's wall and kind go to the merged edge, edge 3's wall is detached.
        Assert.True(SurfaceShape.Remove(project, floor, 0));
        Assert.Equal([new(4000, 0), new(4000, 3000), new(0, 3000)], floor.Outline);
        Assert.Equal(3, floor.Sketch.Raw.Count);
        Assert.Equal([EdgeKind.OutsideCorner, EdgeKind.None, EdgeKind.Trim], floor.EdgeKinds);
        // Old edges 1 and 2 become 0 and 1, edge 0's wall moves to the merged edge 2, and edge 3's
        // wall gets -1.
        Assert.Equal([2, 0, 1, -1], walls.Select(w => w.Elevation!.Edge));

        // A triangle keeps its three vertices.
        Assert.False(SurfaceShape.Remove(project, floor, 0));
        Assert.Equal(3, floor.Outline.Count);
        // An out-of-range index 7 leaves the outline as it was.
        SurfaceShape.Move(floor, 7, new Pt(1, 1), null);
        Assert.Equal(3, floor.Outline.Count);

        floor.EdgeKinds = [EdgeKind.Trim];
        // SyncEdges pads the missing kinds with None.
        floor.SyncEdges();
        Assert.Equal([EdgeKind.Trim, EdgeKind.None, EdgeKind.None], floor.EdgeKinds);
        floor.Outline.RemoveAt(2);
        // It also trims the extra kinds when the outline shrinks to two points.
        floor.SyncEdges();
        Assert.Equal(2, floor.EdgeKinds.Count);
    }
}
