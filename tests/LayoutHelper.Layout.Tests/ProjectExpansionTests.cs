/*
 * Tests that ProjectExpansion.Expand turns a project's surfaces into one numbered list of detail
 * lines, a per-layer layout map and warnings, going storey by storey. They also test that the
 * cross-surface offcut setting pools cut pieces of one material into a shared sheet plan. Each
 * test builds a fresh project with LayoutProject.CreateNew and the Fixtures helpers, calls Expand,
 * and checks only the returned result.
 */
using static LayoutHelper.Layout.Tests.Fixtures;

namespace LayoutHelper.Layout.Tests;

public class ProjectExpansionTests
{
    [Fact]
    public void Expand_GoesStoreyByStoreyAndPlacesEveryLineAndWarning()
    {
        var project = LayoutProject.CreateNew();
        // A second storey with Order 1, so its surfaces are expected after those of the storey the
        // new project starts with.
        var upper = new Storey { BuildingId = project.Buildings[0].Id, Name = "2階", Order = 1 };
        project.Storeys.Add(upper);
        // The fixture wall is moved onto the new storey by setting its StoreyId; it has a single
        // gypsum board layer.
        var top = Wall(project, 3600, 2400, Library.GypsumBoard);
        top.StoreyId = upper.Id;
        var ground = WallWithDoor(project);
        // A layer whose material id is a fresh Guid matches no master material, so it raises a
        // warning instead of adding lines.
        ground.Layers.Add(new LayoutLayer { LayoutMaterialId = Guid.NewGuid() });

        var result = ProjectExpansion.Expand(project);

        // Four lines from each wall: the ground wall's first layer and the upper wall's only
        // layer, none from the unknown-material layer.
        Assert.Equal(8, result.Lines.Count);
        Assert.All(result.Lines.Take(4), l => Assert.Equal(ground.Id, l.SurfaceId));
        Assert.All(result.Lines.Skip(4), l => Assert.Equal(upper.Id, l.StoreyId));
        // Order runs 0 to 7 across the whole result and does not restart for each surface.
        Assert.Equal(Enumerable.Range(0, 8), result.Lines.Select(l => l.Order));
        Assert.All(result.Lines, l => Assert.Equal(project.Buildings[0].Id, l.BuildingId));
        var warning = Assert.Single(result.WarningItems);
        // The warning names both the surface and the exact layer that has no master material.
        Assert.Equal((ground.Id, ground.Layers[1].Id), (warning.SurfaceId, warning.LayerId!.Value));
        // The text form puts the storey name and the surface name in front of the message.
        Assert.Equal("1階 " + ground.Name + "：層の割付材がマスタにありません", Assert.Single(result.Warnings));
        // Layers has an entry for all three layers, including the one that only raised a warning.
        Assert.Equal(3, result.Layers.Count);
    }

    [Fact]
    public void Expand_WarnsOfASurfaceWithoutAStoreyAndStillExpandsIt()
    {
        var project = LayoutProject.CreateNew();
        var lost = Wall(project, 3600, 2400, Library.GypsumBoard);
        // A random StoreyId matches no storey in the project, so this surface has no storey.
        lost.StoreyId = Guid.NewGuid();
        var wall = Wall(project, 3600, 2400, Library.GypsumBoard);

        var result = ProjectExpansion.Expand(project);

        // The storeyless surface gets a warning with a null layer id.
        Assert.Equal(new LayoutWarning(lost.Id, null, lost.Name, "階がありません"), Assert.Single(result.WarningItems));
        Assert.Equal(wall.Id, result.Lines[0].SurfaceId);   // the storeyless surface goes last
        // Its lines are still produced, but with a null StoreyId.
        Assert.All(result.Lines.Where(l => l.SurfaceId == lost.Id), l => Assert.Null(l.StoreyId));
        // It gives the same four lines as the other single-layer wall of this size.
        Assert.Equal(4, result.Lines.Count(l => l.SurfaceId == lost.Id));
    }

    [Fact]
    public void ReuseOffcutsAcrossSurfaces_SharesBoardsAndRewritesNr()
    {
        var project = LayoutProject.CreateNew();
        var first = WallWithDoor(project);
        var second = WallWithDoor(project);
        // Local helper that passes the first layer's layout of one surface and the key "Nr" to Q.
        double Nr(ProjectExpansionResult r, LayoutSurfaceItem s) => Q(r.Of(s.Id, s.Layers[0].Id)!.Layout, "Nr");

        var alone = ProjectExpansion.Expand(project);
        // With the setting off, no offcut group forms and each wall counts six on its own.
        Assert.Empty(alone.OffcutGroups);
        Assert.Equal((6, 6), (Nr(alone, first), Nr(alone, second)));

        // Turning the setting on lets a later surface's cuts use offcuts left by earlier surfaces.
        project.Settings.ReuseOffcutsAcrossSurfaces = true;
        var shared = ProjectExpansion.Expand(project);

        // Ten boards for the cuts of two walls alone; eight when the second wall's cuts may use the
        // first wall's offcuts. Each wall keeps the boards it opened.
        var group = Assert.Single(shared.OffcutGroups);
        Assert.Equal(Library.GypsumBoard, group.Material);
        Assert.Equal(8, group.Plan.SheetCount);
        // The first wall keeps six and the second needs only four; 6 + 4 is the group's eight
        // sheets.
        Assert.Equal((6, 4), (Nr(shared, first), Nr(shared, second)));
        // The second wall's Nr text carries the cross-surface marker, so the lower count can be
        // told apart from a plain count.
        Assert.Contains("面をまたぐ", shared.Of(second.Id, second.Layers[0].Id)!.Layout.Quantities["Nr"].Text);
    }
}
