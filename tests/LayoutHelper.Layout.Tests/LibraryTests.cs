/*
 * Checks the starting state of a new project and of the built-in master library. A new project has
 * one building, one storey, no surfaces, fixed master counts, sequential four-digit material
 * codes, rules that all name existing materials, and ids that match across separate Library.Create
 * calls.
 */
namespace LayoutHelper.Layout.Tests;

public class LibraryTests
{
    [Fact]
    public void CreateNew_StartsWithOneBuildingOneStoreyAndTheDefaultMasters()
    {
        var project = LayoutProject.CreateNew();

        Assert.Equal("本棟", Assert.Single(project.Buildings).Name);
        var storey = Assert.Single(project.Storeys);
        Assert.Equal(("1階", project.Buildings[0].Id), (storey.Name, storey.BuildingId));
        Assert.Empty(project.Surfaces);
        Assert.Equal("無題", project.DisplayName);

        var masters = project.Masters;
        // Fixed sizes of the built-in masters: 9 units, 30 materials and 9 layout materials.
        Assert.Equal((9, 30, 9), (masters.Units.Count, masters.Materials.Count, masters.LayoutMaterials.Count));
        // Material codes run 0001 to 0030, zero-padded to four digits.
        Assert.Equal(Enumerable.Range(1, 30).Select(i => $"{i:D4}"), masters.Materials.Select(m => m.Code));
        Assert.Equal(Library.GypsumBoard, masters.LayoutMaterial(Library.LayoutMaterialId(Library.GypsumBoard))!.Name);
        // Every rule names a material that the master holds.
        Assert.All(masters.LayoutMaterials.SelectMany(l => l.Rules), r => Assert.NotNull(masters.Material(r.MaterialId)));
        // No two materials share an id.
        Assert.Equal(masters.Materials.Count, masters.Materials.Select(m => m.Id).Distinct().Count());
    }

    [Fact]
    public void Create_GivesTheSameIdsEveryTime()
    {
        // Two independent Create calls are compared, so every id in the library must be fixed
        // rather than freshly generated.
        var (a, b) = (Library.Create(), Library.Create());
        Assert.Equal(a.Materials.Select(m => m.Id), b.Materials.Select(m => m.Id));
        Assert.Equal(a.LayoutMaterials.SelectMany(l => l.Rules).Select(r => r.Id), b.LayoutMaterials.SelectMany(l => l.Rules).Select(r => r.Id));
        Assert.Equal(a.Units.Select(u => u.Id), b.Units.Select(u => u.Id));
    }
}
