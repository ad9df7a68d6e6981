/*
 * Tests ReportFilter, which narrows an expansion result to chosen buildings, storeys and
 * categories. Choices lists the options found in a project, Matches checks one surface, and Apply
 * builds a filtered copy of a ProjectExpansion.Expand result that shares the layout entries. An
 * empty filter returns the same result object, and a non-empty one drops lines that have no
 * surface.
 */
using static LayoutHelper.Layout.Tests.Fixtures;

namespace LayoutHelper.Layout.Tests;

public class ReportFilterTests
{
    /// <summary>
    /// Builds a ground wall with a padded category and an upper-storey wall with two layers and no
    /// category.
    /// </summary>
    private static (LayoutProject Project, LayoutSurfaceItem Ground, LayoutSurfaceItem Upper) TwoStoreys()
    {
        var project = LayoutProject.CreateNew();
        var upper = new Storey { BuildingId = project.Buildings[0].Id, Name = "2階", Order = 1 };
        project.Storeys.Add(upper);
        var ground = Wall(project, 3600, 2400, Library.GypsumBoard);
        // The spaces show that categories are compared after trimming.
        ground.Category = " 内装 ";
        var top = Wall(project, 3600, 2400, Library.GypsumBoard, Library.VinylCloth);
        top.StoreyId = upper.Id;
        return (project, ground, top);
    }

    [Fact]
    public void Filter_OffersTheChoicesAndKeepsOnlyTheChosenStorey()
    {
        var (project, ground, upper) = TwoStoreys();
        var result = ProjectExpansion.Expand(project);

        var (buildings, storeys, categories) = ReportFilter.Choices(project);
        Assert.Equal(["本棟"], buildings.Select(c => c.Name));
        Assert.Equal(["1階", "2階"], storeys.Select(c => c.Name));
        // Each category pairs a key with a display name; the upper wall's blank key is shown as
        // NoCategory and listed after the named category.
        Assert.Equal([("内装", "内装"), ("", ReportFilter.NoCategory)], categories.Select(c => (c.Key, c.Name)));

        // Keeps only the second storey, the one TwoStoreys adds.
        var filter = new ReportFilter { Storeys = [storeys[1].Id] };
        Assert.False(filter.Matches(project, ground));
        var filtered = filter.Apply(project, result);

        Assert.NotEmpty(filtered.Lines);
        Assert.All(filtered.Lines, l => Assert.Equal(upper.Id, l.SurfaceId));
        Assert.Equal(result.Lines.Count(l => l.SurfaceId == upper.Id), filtered.Lines.Count);
        // Layers keeps only the upper wall's layers, in layer order.
        Assert.Equal(upper.Layers.Select(l => (upper.Id, l.Id)), filtered.Layers.Keys);
        // Apply shares the result's layout entries instead of copying them.
        Assert.Same(result.Of(upper.Id, upper.Layers[1].Id), filtered.Of(upper.Id, upper.Layers[1].Id));
    }

    [Fact]
    public void Filter_PassesEverythingWhenEmptyAndDropsLinesWithoutASurface()
    {
        var (project, ground, upper) = TwoStoreys();
        var lost = Wall(project, 1000, 1000);
        lost.StoreyId = Guid.NewGuid();
        var result = ProjectExpansion.Expand(project);
        // A hand-made line with no SurfaceId.
        result.Lines.Add(new LayoutDetailLine { Name = "手入力" });

        // All is the empty filter, so Apply returns the very same result object.
        Assert.Same(result, ReportFilter.All.Apply(project, result));

        var blank = new ReportFilter { Categories = [""] };
        Assert.True(blank.Matches(project, upper));
        Assert.False(blank.Matches(project, ground));   // " 内装 " is compared trimmed
        var kept = blank.Apply(project, result);
        // A non-empty filter drops the surfaceless line.
        Assert.DoesNotContain(kept.Lines, l => l.SurfaceId is null);
        // Warnings are kept whole, not filtered.
        Assert.Equal(result.Warnings, kept.Warnings);

        var (buildings, storeys, _) = ReportFilter.Choices(project);
        // The lost wall's storey does not exist, so Choices adds NoBuilding and NoStorey entries
        // at the end, and choosing that storey matches the wall.
        Assert.Equal(ReportFilter.NoBuilding, buildings[^1].Name);
        Assert.Equal(ReportFilter.NoStorey, storeys[^1].Name);
        Assert.True(new ReportFilter { Storeys = [storeys[^1].Id] }.Matches(project, lost));
    }
}
