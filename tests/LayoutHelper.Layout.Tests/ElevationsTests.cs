/*
 * Checks Elevations, which unfolds a floor outline into walls: Walls makes one wall for each edge
 * given a height, Plan lays them out on an elevation page, and Apply adds that page as a drawing
 * and the walls as surfaces traced on it. Rebuild matches a new plan against the walls already
 * made, keeping user edits and adding or removing walls by edge. Walls start at the floor's top
 * edge and walk the outline backwards, taking letters A, B, C in that order.
 */
using static LayoutHelper.Layout.Tests.Fixtures;

namespace LayoutHelper.Layout.Tests;

public class ElevationsTests
{
    /// <summary>
    /// Each listed edge gets a 2400 high wall; edges left out get none.
    /// </summary>
    private static Dictionary<int, double> Heights(params int[] edges) => edges.ToDictionary(e => e, _ => 2400.0);

    private static LayoutSurfaceItem Floor(LayoutProject project)
    {
        // A 4000×3000 floor given straight as an outline, with no sketch.
        var floor = new LayoutSurfaceItem
        {
            StoreyId = project.Storeys[0].Id, Part = SurfacePart.Floor, Name = "床1", Category = "内装",
            Outline = Rect(0, 0, 4000, 3000),
        };
        project.Surfaces.Add(floor);
        return floor;
    }

    [Fact]
    public void Apply_UnfoldsAFloorIntoCalibratedWalls()
    {
        var project = LayoutProject.CreateNew();
        var floor = Floor(project);
        var walls = Elevations.Walls(floor.Outline, Heights(0, 1, 2, 3));
        var page = Elevations.Plan(walls);

        var added = Elevations.Apply(project, floor, page, [7], Library.LayoutMaterialId(Library.GypsumBoard));

        // Rect's edges are bottom 0, right 1, top 2 and left 3; starting at 2 and stepping back
        // gives 2, 1, 0, 3, hence widths 4000, 3000, 4000, 3000.
        Assert.Equal([2, 1, 0, 3], Elevations.UnfoldOrder(floor.Outline));   // from the top edge, walking back
        Assert.Equal(["床1 A面", "床1 B面", "床1 C面", "床1 D面"], added.Select(w => w.Name));
        Assert.Equal([4000, 3000, 4000, 3000], added.Select(w => Math.Round(Openings.Extent(w.Outline).W, 6)));
        Assert.All(added, w => Assert.Equal(2400, Openings.Extent(w.Outline).H, 6));
        Assert.All(added, w => Assert.Equal(("内装", Library.LayoutMaterialId(Library.GypsumBoard)), (w.Category, w.Layers[0].LayoutMaterialId)));
        // Wall A's outline edges alternate plain and inside corner, the corners being where its
        // neighbours meet it.
        Assert.Equal([EdgeKind.None, EdgeKind.InsideCorner, EdgeKind.None, EdgeKind.InsideCorner], added[0].EdgeKinds);
        // The bytes passed to Apply go onto the one drawing it added.
        Assert.Equal([7], Assert.Single(project.Drawings).PdfBytes!);
        Assert.Equal(Heights(0, 1, 2, 3), Elevations.CurrentHeights(project, floor));
        Assert.Equal(4, ProjectExpansion.Expand(project).Layers.Count);
    }

    [Fact]
    public void TracedFloor_UnfoldsFromItsTopEdgeWithTheDoorOnTheFloorAndTheBeamAtTheTop()
    {
        var project = LayoutProject.CreateNew();
        var plan = new Drawing { Name = "平面図" };
        plan.Calibration(1).RefX = new ReferenceDimension(new Pt(100, 100), new Pt(300, 100), 4000);
        project.Drawings.Add(plan);
        var floor = Floor(project);
        // Page 1 runs 4000 / 200 = 20 mm a point, so 200×150 pt traces the same 4000×3000 floor.
        Sketches.Record(floor.Sketch, plan.Id, 1, [new(100, 100), new(300, 100), new(300, 250), new(100, 250)]);
        var ceiling = new LayoutSurfaceItem { StoreyId = floor.StoreyId, Part = SurfacePart.Ceiling, Name = "天井1" };
        Sketches.Record(ceiling.Sketch, plan.Id, 1, floor.Sketch.Raw);
        project.Surfaces.Add(ceiling);
        Sketches.Rebuild(project);

        Assert.Equal(2, Elevations.UnfoldOrder(floor.Outline)[0]);
        var page = Elevations.Plan(Elevations.Walls(floor.Outline, Heights(0, 1, 2, 3)));
        var walls = Elevations.Apply(project, floor, page, [], null);
        var door = Openings.Add(walls[0], Openings.Default(walls[0]))!;
        // The beam lies along raw y = 100 from x 150 to 250, on the floor's edge 0.
        Beams.Create(project, floor.StoreyId, plan.Id, 1, new Pt(150, 100), new Pt(250, 100), 400, 300);
        var cut = Assert.Single(Beams.Cuts(project, walls[2]));   // wall C stands on edge 0

        var toRaw = Openings.ToRaw(project, walls[0].Sketch)!;
        // Mapped back to page points, the door's lowest point matches wall A's lowest point on the
        // page, and the cut's highest point matches wall C's highest.
        Assert.Equal(page.Rects[0].Min(p => p.Y), door.Outline.Min(p => toRaw(p)!.Value.Y), 6);
        Assert.Equal(page.Rects[2].Max(p => p.Y), cut.Outline.Max(p => toRaw(p)!.Value.Y), 6);
    }

    [Fact]
    public void Walls_UnfoldAlikeForEitherWindingAndNameTheirCorners()
    {
        List<Pt> ccw = Rect(0, 0, 4000, 3000);
        List<Pt> cw = [new(0, 0), new(0, 3000), new(4000, 3000), new(4000, 0)];
        var a = Elevations.Walls(ccw, Heights(0, 1, 2, 3));
        var b = Elevations.Walls(cw, Heights(0, 1, 2, 3));
        // Clockwise and counter-clockwise floors give the same walls in the same order.
        Assert.Equal(a.Select(w => (w.Letter, w.LengthMm, w.Left, w.Right, w.LeftKind, w.RightKind)),
            b.Select(w => (w.Letter, w.LengthMm, w.Left, w.Right, w.LeftKind, w.RightKind)));

        // An L: vertex 3 (2000,2000) turns outwards; edge 0 has no wall, so its ends are trims.
        List<Pt> l = [new(0, 0), new(4000, 0), new(4000, 2000), new(2000, 2000), new(2000, 4000), new(0, 4000)];
        var walls = Elevations.Walls(l, Heights(1, 2, 3, 4, 5));
        // Edge 4 is the top, so A stands on it; edge 0 has no wall, so D and E, next to it, end in
        // trims.
        Assert.Equal(
        [
            ("A", 4, EdgeKind.InsideCorner, EdgeKind.InsideCorner),
            ("B", 3, EdgeKind.InsideCorner, EdgeKind.OutsideCorner),
            ("C", 2, EdgeKind.OutsideCorner, EdgeKind.InsideCorner),
            ("D", 1, EdgeKind.InsideCorner, EdgeKind.Trim),
            ("E", 5, EdgeKind.Trim, EdgeKind.InsideCorner),
        ], walls.Select(w => (w.Letter, w.Edge, w.LeftKind, w.RightKind)));
        // Past Z a letter carries a number: index 27 gives B2, which with A at index 0 is B on the
        // alphabet's second pass.
        Assert.Equal("B2", Elevations.Letter(27));
    }

    [Fact]
    public void Rebuild_KeepsWallsAndNamesTheUserChangedAndRemovesVanishedEdges()
    {
        var project = LayoutProject.CreateNew();
        var floor = Floor(project);
        var first = Elevations.Apply(project, floor, Elevations.Plan(Elevations.Walls(floor.Outline, Heights(0, 1, 2, 3))), [], null);
        // first[2] is wall C, on edge 0; its new name and the window added to wall D should both
        // survive the rebuild.
        first[2].Name = "北側";   // edge 0
        first[3].Holes.Add(new LayoutHoleItem { Name = "窓", Rect = new OpeningRect { X = 100, Y = 100, Width = 500, Height = 500 } });

        // Edge 1 is left out of the heights this time.
        var result = Elevations.Rebuild(project, floor, Elevations.Plan(Elevations.Walls(floor.Outline, Heights(0, 2, 3))), [], null);

        Assert.Equal([first[0], first[2], first[3]], result.Updated);
        Assert.Equal([first[1]], result.Removed);
        Assert.Empty(result.Added);
        // The wall on edge 3 is re-lettered C once B is gone, while the user's name on edge 0
        // stays.
        Assert.Equal(["床1 A面", "北側", "床1 C面"], result.Updated.Select(w => w.Name));
        Assert.DoesNotContain(first[1], project.Surfaces);
        // Rebuild leaves one drawing rather than adding a second.
        Assert.Single(project.Drawings);
        // Wall D keeps its 3000 width and its 500 wide window.
        Assert.Equal(3000, Openings.Extent(first[3].Outline).W, 6);
        Assert.Equal(500, Openings.Extent(first[3].Holes[0].Outline).W, 6);

        var again = Elevations.Rebuild(project, floor, Elevations.Plan(Elevations.Walls(floor.Outline, Heights(0, 1, 2, 3))), [], null);
        // Giving edge 1 back adds a fresh wall B.
        Assert.Equal("床1 B面", Assert.Single(again.Added).Name);
        Assert.Equal(Heights(0, 1, 2, 3), Elevations.CurrentHeights(project, floor));
    }
}
