/*
 * Checks CutLists on expanded projects: ByMaterial groups the cut pieces by material, BySurface
 * lists them per surface and layer, and Irregulars numbers the pieces that are not rectangles.
 * Layers laid from rolls give no cut list.
 */
using static LayoutHelper.Layout.Tests.Fixtures;

namespace LayoutHelper.Layout.Tests;

public class CutListsTests
{
    [Fact]
    public void CutLists_ListTheWallsCutsByMaterialBySurfaceAndItsIrregularPieces()
    {
        var project = LayoutProject.CreateNew();
        var wall = WallWithDoor(project);
        var result = ProjectExpansion.Expand(project);

        var block = Assert.Single(CutLists.ByMaterial(project, result));
        Assert.Equal(Library.GypsumBoard, block.Material);
        // Seven cuts fill six rows, so one row counts two; the irregular 910×580 row stays apart
        // from the plain one.
        Assert.Equal(7, block.Count);
        Assert.Equal(
            [(870, 1820, false), (480, 1820, false), (440, 1820, false), (910, 580, false), (910, 580, true), (870, 580, false)],
            block.Rows.Select(r => (r.WidthMm, r.HeightMm, r.Irregular)));
        Assert.Equal(new CutPlace(wall.Name, 2), Assert.Single(block.Rows[4].Places));

        var surface = Assert.Single(CutLists.BySurface(project, result));
        // The wall's one layer is layer 1 on the first storey, with seven cuts taken from five
        // boards.
        Assert.Equal(("1階", wall.Name, 1, 7, 5), (surface.Storey, surface.Surface, surface.LayerNumber, surface.Count, surface.Plan!.SheetCount));

        // Above the door: 910×580 boards that lose the door's top corner (470 and 430 wide, 180 high),
        // 0.4432 and 0.4504 m2.
        var irregulars = CutLists.Irregulars(project, result);
        Assert.Equal([1, 2], irregulars.Select(p => p.Number));
        // AreaM2 is rounded to three places, so 0.4432 gives 0.443; X 910 and Y 1820 place the
        // first piece.
        Assert.Equal((910, 580, 0.443, 910, 1820), (irregulars[0].WidthMm, irregulars[0].HeightMm, irregulars[0].AreaM2, irregulars[0].X, irregulars[0].Y));
        Assert.Equal(0.45, irregulars[1].AreaM2);   // 0.4504 m2
        Assert.Equal(6, irregulars[0].Edges.Count);   // four sides, less the door, and the door's two edges
        Assert.Contains((new Pt(910, 180), new Pt(440, 180)), irregulars[0].Edges);
    }

    [Fact]
    public void CutLists_TakeTileLayersAndLeaveRollsOut()
    {
        var project = LayoutProject.CreateNew();
        Wall(project, 1050, 1000, Library.Tile100, Library.VinylCloth);
        var result = ProjectExpansion.Expand(project);

        // Ten rows of 100 pitch leave a 50 wide column.
        var block = Assert.Single(CutLists.ByMaterial(project, result));
        Assert.Equal(Library.Tile100, block.Material);
        var row = Assert.Single(block.Rows);
        // Only the tile layer gives a block; the vinyl cloth on the same wall adds none.
        Assert.Equal((50, 95, 10), (row.WidthMm, row.HeightMm, row.Count));
        Assert.Single(CutLists.BySurface(project, result));
    }
}
