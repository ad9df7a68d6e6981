namespace LayoutHelper.Layout.Tests;

/// <summary>Surfaces and projects built the way a caller builds them.</summary>
internal static class Fixtures
{
    public static List<Pt> Rect(double x0, double y0, double x1, double y1) =>
        [new(x0, y0), new(x1, y0), new(x1, y1), new(x0, y1)];

    public static LayoutMaterial Master(LayoutProject project, string name) =>
        project.Masters.LayoutMaterial(Library.LayoutMaterialId(name))!;

    /// <summary>A wall on the project's first storey, with one layer of each named layout material.</summary>
    public static LayoutSurfaceItem Wall(LayoutProject project, double width, double height,
        params string[] materials)
    {
        var wall = new LayoutSurfaceItem
        {
            StoreyId = project.Storeys[0].Id,
            Name = SurfaceFinder.NextName(project, project.Storeys[0].Id, SurfacePart.Wall),
            Order = project.Surfaces.Count,
            Outline = Rect(0, 0, width, height),
        };
        foreach (var name in materials)
            wall.Layers.Add(new LayoutLayer { LayoutMaterialId = Library.LayoutMaterialId(name) });
        project.Surfaces.Add(wall);
        return wall;
    }

    /// <summary>The README's wall: 3600×2400 with the default door and one gypsum board layer.</summary>
    public static LayoutSurfaceItem WallWithDoor(LayoutProject project)
    {
        var wall = Wall(project, 3600, 2400, Library.GypsumBoard);
        Openings.Add(wall, Openings.Default(wall));
        return wall;
    }

    public static double Q(LayoutResult layout, string symbol) => layout.Q(symbol).Value;
}
