/*
 * Tests SurfaceOrder, which manages the Order numbers of the surfaces in a storey. Move and
 * MoveNextTo reorder one surface within a given list of siblings, using only the slots those
 * siblings held, and report whether anything changed. Normalize renumbers the orders.
 * SortWallsByDrawing and MoveDrawingNextTo order walls by the drawing their sketch was recorded
 * on.
 */
using static LayoutHelper.Layout.Tests.Fixtures;

namespace LayoutHelper.Layout.Tests;

public class SurfaceOrderTests
{
    /// <summary>
    /// The first storey's surfaces, in the order SurfacesOf returns them.
    /// </summary>
    private static List<LayoutSurfaceItem> Ordered(LayoutProject project) =>
        project.SurfacesOf(project.Storeys[0].Id).ToList();

    [Fact]
    public void Move_ReordersSiblingsWithinTheirOwnSlots()
    {
        var project = LayoutProject.CreateNew();
        var (a, b, c) = (Wall(project, 1, 1), Wall(project, 1, 1), Wall(project, 1, 1));
        var ceiling = Wall(project, 1, 1);
        ceiling.Part = SurfacePart.Ceiling;
        var walls = new[] { a, b, c };

        // An offset of -5 goes past the front, so c is clamped to the first wall slot, and the
        // ceiling, which is not among the walls, keeps its place.
        Assert.True(SurfaceOrder.Move(project, walls, c, -5));   // clamped to the front
        Assert.Equal([c, a, b, ceiling], Ordered(project));
        Assert.False(SurfaceOrder.Move(project, walls, ceiling, 0));

        // Puts c right after b within the first three, giving a, b, c.
        Assert.True(SurfaceOrder.MoveNextTo(project, Ordered(project).Take(3).ToList(), c, b, after: true));
        Assert.Equal([a, b, c, ceiling], Ordered(project));
        // Moving a surface next to itself changes nothing and returns false.
        Assert.False(SurfaceOrder.MoveNextTo(project, walls, a, a, after: false));

        (a.Order, b.Order, c.Order, ceiling.Order) = (5, 2, 2, 0);
        // The tie between b and c at 2 is kept in list order, and everything is renumbered 0 to 3.
        SurfaceOrder.Normalize(project);
        Assert.Equal([0, 1, 2, 3], new[] { ceiling, b, c, a }.Select(s => s.Order));
        (a.Order, ceiling.Order) = (10, 20);
        // With distinct values, gaps included, the numbers are left as they are.
        SurfaceOrder.Normalize(project);
        Assert.Equal([10, 1, 2, 20], new[] { a, b, c, ceiling }.Select(s => s.Order));
    }

    [Fact]
    public void Drawings_OrderTheWallsDrawnOnThem()
    {
        var project = LayoutProject.CreateNew();
        var (first, second) = (new Drawing { Name = "1" }, new Drawing { Name = "2" });
        project.Drawings.AddRange([first, second]);
        var (onSecond, onFirst, undrawn) = (Wall(project, 1, 1), Wall(project, 1, 1), Wall(project, 1, 1));
        var floor = Wall(project, 1, 1);
        floor.Part = SurfacePart.Floor;
        // Each sketch is recorded on a drawing; the floor is also on the second drawing but is not
        // a wall.
        Sketches.Record(onSecond.Sketch, second.Id, 0, [new(0, 0)]);
        Sketches.Record(onFirst.Sketch, first.Id, 0, [new(0, 0)]);
        Sketches.Record(floor.Sketch, second.Id, 0, [new(0, 0)]);

        SurfaceOrder.SortWallsByDrawing(project);
        // Walls follow drawing order, the undrawn wall comes after them, and the floor stays after
        // all the walls.
        Assert.Equal([onFirst, onSecond, undrawn, floor], Ordered(project));

        // Swapping the drawings also reorders the walls drawn on them.
        Assert.True(SurfaceOrder.MoveDrawingNextTo(project, first.Id, second.Id, after: true));
        Assert.Equal([second, first], project.Drawings);
        Assert.Equal([onSecond, onFirst, undrawn, floor], Ordered(project));
        // first is already after second, so nothing changes.
        Assert.False(SurfaceOrder.MoveDrawingNextTo(project, first.Id, second.Id, after: true));
        // An unknown target drawing returns false.
        Assert.False(SurfaceOrder.MoveDrawingNextTo(project, first.Id, Guid.NewGuid(), after: true));
    }
}
