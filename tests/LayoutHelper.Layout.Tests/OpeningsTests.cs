/*
 * Checks opening and surface helpers. Openings creates, reads and edits openings as axis-aligned
 * rectangles measured from the surface's lower corner. A drawn opening keeps its sketch only when
 * the new corners convert back. SurfaceFinder picks the surface a hole belongs to and proposes the
 * next free surface and hole names.
 */
using static LayoutHelper.Layout.Tests.Fixtures;

namespace LayoutHelper.Layout.Tests;

public class OpeningsTests
{
    [Fact]
    public void Openings_AddTheDefaultDoorAndEditItAsARectangle()
    {
        var project = LayoutProject.CreateNew();
        var wall = Wall(project, 3600, 2400);

        // The default door on a 3600 wide wall is 900 × 2000, centred at (3600 − 900) / 2 = 1350
        // and standing on the bottom edge.
        var door = Openings.Add(wall, Openings.Default(wall))!;

        Assert.Equal("開口1", door.Name);
        Assert.Equal(Rect(1350, 0, 2250, 2000), door.Outline);
        var rect = Openings.RectOf(wall, door)!;
        // RectOf gives X, Y, width and height, while Outline holds the corner points.
        Assert.Equal((1350, 0, 900, 2000), (rect.X, rect.Y, rect.Width, rect.Height));
        rect.X = 100;
        Assert.Equal(1350, door.Rect!.X);   // RectOf hands out a copy
        Assert.True(Openings.SetRect(wall, door, rect));
        Assert.Equal(Rect(100, 0, 1000, 2000), door.Outline);
        // A zero-width rectangle is rejected, and Add returns null for a zero-height one.
        Assert.False(Openings.SetRect(wall, door, new OpeningRect { Width = 0, Height = 10 }));
        Assert.Null(Openings.Add(wall, new OpeningRect { Width = 10 }));

        var floor = new LayoutSurfaceItem { Part = SurfacePart.Floor, Outline = Rect(200, 300, 700, 1100) };
        var middle = Openings.Default(floor);
        // On a floor spanning 200..700 by 300..1100, the default covers the full 500 width and
        // sits 100 up. Its coordinates are relative to the outline's lower corner.
        Assert.Equal((0, 100, 500, 600), (middle.X, middle.Y, middle.Width, middle.Height));
        Assert.Equal("窓", Openings.Add(floor, middle, " 窓 ")!.Name);
        // The relative (0, 100) becomes absolute (200, 400), and the name is trimmed.
        Assert.Equal(Rect(200, 400, 700, 1000), floor.Holes[0].Outline);
    }

    [Fact]
    public void SetRect_KeepsADrawnOpeningOnItsDrawingWhenItsCornersConvertBack()
    {
        var wall = new LayoutSurfaceItem { Outline = Rect(0, 0, 3600, 2400) };
        var drawn = new LayoutHoleItem { Sketch = new Sketch { Raw = [new(0, 0)] }, Outline = Rect(0, 0, 10, 10) };
        var rect = new OpeningRect { X = 100, Y = 200, Width = 300, Height = 400 };

        // The converter maps each mm corner to sketch units: (100, 200) and (400, 600) become (10,
        // 20) and (40, 60). The opening stays a drawing with no Rect.
        Assert.True(Openings.SetRect(wall, drawn, rect, mm => new Pt(mm.X / 10, mm.Y / 10)));
        Assert.Null(drawn.Rect);
        Assert.Equal(Rect(10, 20, 40, 60), drawn.Sketch.Raw);
        Assert.Equal(Rect(100, 200, 400, 600), drawn.Outline);

        // The corner at X = 400 fails to convert, so the sketch is cleared and the opening falls
        // back to a plain Rect.
        Assert.True(Openings.SetRect(wall, drawn, rect, mm => mm.X > 300 ? null : mm));
        Assert.True(drawn.Sketch.IsEmpty);
        Assert.Equal(300, drawn.Rect!.Width);

        // A triangle is not a rectangle, so RectOf gives null.
        Assert.Null(Openings.RectOf(wall, new LayoutHoleItem { Outline = [new(0, 0), new(10, 0), new(5, 8)] }));
        // FromCorners accepts corners in any order, but returns null when they share an X.
        Assert.Equal(Rect(1, 2, 5, 6), Openings.FromCorners(new Pt(5, 2), new Pt(1, 6)));
        Assert.Null(Openings.FromCorners(new Pt(5, 2), new Pt(5, 6)));
        Assert.False(Openings.IsAxisRect([new(0, 0), new(10, 1), new(10, 10), new(0, 10)]));
        // IsAxisRect allows a small deviation: an offset of 0.4 passes while 1 fails.
        Assert.True(Openings.IsAxisRect([new(0, 0), new(10, 0.4), new(10, 10), new(0, 10)]));
    }

    [Fact]
    public void SurfaceFinder_PicksTheSurfaceForAHoleAndNamesTheNextOnes()
    {
        var project = LayoutProject.CreateNew();
        var big = Wall(project, 4000, 4000);
        var small = Wall(project, 1000, 1000);
        small.Outline = Rect(500, 500, 1500, 1500);
        var away = Wall(project, 1000, 1000);
        away.Outline = Rect(5000, 0, 6000, 1000);
        var surfaces = project.Surfaces;

        // A hole inside both walls goes to the smaller one, unless a preferred surface that also
        // contains it is given.
        Assert.Same(small, SurfaceFinder.ForHole(surfaces, Rect(900, 900, 1100, 1100)));
        Assert.Same(big, SurfaceFinder.ForHole(surfaces, Rect(900, 900, 1100, 1100), big));
        Assert.Same(away, SurfaceFinder.ForHole(surfaces, Rect(6100, 400, 6300, 600)));   // 200 from its edge
        Assert.Null(SurfaceFinder.ForHole(surfaces, Rect(6300, 400, 6500, 600)));          // 400 is out of reach
        Assert.Null(SurfaceFinder.ForHole(surfaces, []));

        Assert.Equal(["壁1", "壁2", "壁3"], surfaces.Select(s => s.Name));
        away.Name = "壁4";
        // The next name follows the highest number in use (4 gives 5), not the count of walls, and
        // each surface part numbers separately.
        Assert.Equal("壁5", SurfaceFinder.NextName(project, project.Storeys[0].Id, SurfacePart.Wall));
        Assert.Equal("天井1", SurfaceFinder.NextName(project, project.Storeys[0].Id, SurfacePart.Ceiling));
        big.Holes.Add(new LayoutHoleItem { Name = "開口1" });
        big.Holes.Add(new LayoutHoleItem { Name = "開口3" });
        // Gaps are not filled: holes 1 and 3 lead to 4.
        Assert.Equal("開口4", SurfaceFinder.NextHoleName(big));
    }
}
