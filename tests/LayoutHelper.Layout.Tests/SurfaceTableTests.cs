/*
 * Tests SurfaceTable.Rows, which turns an expansion result into one row per expanded layer, with
 * storey, surface, material, kind and quantity columns. Rows follows the result rather than the
 * current project, but takes layer numbers from the project as it is now.
 */
using static LayoutHelper.Layout.Tests.Fixtures;

namespace LayoutHelper.Layout.Tests;

public class SurfaceTableTests
{
    [Fact]
    public void Rows_ShowEveryExpandedLayerWithItsQuantities()
    {
        var project = LayoutProject.CreateNew();
        var wall = WallWithDoor(project);
        // A layer with no master material; its row shows a placeholder name, no kind and zero
        // warnings.
        wall.Layers.Add(new LayoutLayer { LayoutMaterialId = Guid.NewGuid() });
        wall.Layers.Add(new LayoutLayer { LayoutMaterialId = Library.LayoutMaterialId(Library.VinylCloth) });
        var result = ProjectExpansion.Expand(project);
        // Inserted after Expand, so the result does not know about it, yet it shifts the other
        // layers' numbers.
        wall.Layers.Insert(0, new LayoutLayer { LayoutMaterialId = Library.LayoutMaterialId(Library.VinylCloth) });

        var rows = SurfaceTable.Rows(project, result);

        // The layer added after the expansion has no row but keeps its number.
        Assert.Equal([2, 3, 4], rows.Select(r => r.LayerNumber));
        var board = rows[0];
        Assert.Equal(("1階", wall.Name, Library.GypsumBoard, (LayoutKind?)LayoutKind.Panel),
            (board.Storey, board.Surface, board.Material, board.Kind));
        // One full board and seven cut ones make eight in total.
        Assert.Equal((1, 7, 8, 6), (board.Full, board.Cut, board.Total, board.Reused));
        Assert.Equal(6.84, board.AreaM2, 6);
        Assert.Equal(7.9, board.JointM, 6);
        Assert.Equal(("（マスタにありません）", (LayoutKind?)null, 0), (rows[1].Material, rows[1].Kind, rows[1].Warnings));
        Assert.Equal(LayoutKind.Roll, rows[2].Kind);
        // The vinyl cloth layer is laid in strips from a single roll.
        Assert.True(rows[2].Strips > 0 && rows[2].Rolls == 1);
    }
}
