/*
 * Checks how detail lines are totalled per material. MaterialTotals.ByTrade groups lines by the
 * master's trade and material, sums and rounds each quantity using the material's rounding
 * settings, and adds up the prices. MeasureTotal.Build turns the same lines into flat rows.
 * ApplyRounding is tested directly for each RoundMode, including a zero unit.
 */
using static LayoutHelper.Layout.Tests.Fixtures;

namespace LayoutHelper.Layout.Tests;

public class MaterialTotalsTests
{
    [Fact]
    public void Totals_SumTheWallsLinesByTradeWithPrices()
    {
        var project = LayoutProject.CreateNew();
        WallWithDoor(project);
        project.Masters.Materials.Single(m => m.Name == "石膏ボード").Price = 1000m;
        var result = ProjectExpansion.Expand(project);

        // The wall uses only interior materials, so a single trade group comes back.
        var trade = Assert.Single(MaterialTotals.ByTrade(project.Masters, result.Lines));
        Assert.Equal("内装工事", trade.Trade);
        // Each total is rounded by its own material's unit, so the tape and putty show as 5.2 and
        // 7.9.
        Assert.Equal([("石膏ボード", 8.0, "枚"), ("ビス", 171, "本"), ("ジョイントテープ", 5.2, "m"), ("パテ処理", 7.9, "m")],
            trade.Lines.Select(l => (l.Name, l.RoundedQuantity, l.Unit)));
        // Only the board has a price: 8 × 1000 = 8000.
        Assert.Equal(8000m, trade.Amount);

        var rows = MeasureTotal.Build(project, result.Lines);
        Assert.Equal(new MeasureTotalRow("内装工事", "ボード", "石膏ボード", "t12.5 910×1820", "枚", 8m, 1000m, null), rows[0]);
        // The screw row has no spec and no price, so both are null rather than blank or zero.
        Assert.Equal(new MeasureTotalRow("内装工事", "ボード", "ビス", null, "本", 171m, null, null), rows[1]);
    }

    [Theory]
    [InlineData(RoundMode.Up, 12, 20)]
    [InlineData(RoundMode.Down, 18, 10)]
    [InlineData(RoundMode.Nearest, 15, 20)]
    [InlineData(RoundMode.None, 12, 12)]
    public void ApplyRounding_RoundsToTheUnit(RoundMode mode, double value, double rounded)
    {
        // With a unit of 10: Up takes 12 to 20, Down takes 18 to 10, Nearest takes 15 up to 20,
        // and None leaves 12 as it is.
        Assert.Equal(rounded, new Material { RoundMode = mode, RoundUnit = 10 }.ApplyRounding(value));
        // A unit of 0 turns rounding off for every mode.
        Assert.Equal(value, new Material { RoundMode = mode, RoundUnit = 0 }.ApplyRounding(value));
    }

    [Fact]
    public void ByTrade_PutsMaterialsMissingFromTheMasterLastAndBlankTradesTogether()
    {
        var masters = Library.Create();
        var sheet = masters.Materials.Single(m => m.Name == "透湿防水シート");   // m2, up to 0.01
        var board = masters.Materials[0];
        LayoutDetailLine Line(Guid id, double result, string trade = "") =>
            new() { MaterialId = id, Result = result, Trade = trade, Name = "消えた材料", UnitName = "式" };
        var gone = Guid.NewGuid();
        // The sheet lines carry a blank trade, yet they are grouped under the master's trade for
        // that material. The two lines for the missing material have trades "" and " ", and these
        // meet under NoTrade.
        var lines = new[] { Line(gone, 1), Line(sheet.Id, 0.101), Line(sheet.Id, 0.2), Line(board.Id, 3), Line(gone, 2, " ") };

        var trades = MaterialTotals.ByTrade(masters, lines);

        // Trades follow master order, and the group for materials absent from the master comes
        // last.
        Assert.Equal(["内装工事", "外装工事", MaterialTotals.NoTrade], trades.Select(t => t.Trade));
        var wrap = trades[1].Lines.Single();
        // 0.101 + 0.2 = 0.301, which rounds up to the sheet's 0.01 unit as 0.31, from 2 lines.
        Assert.Equal((0.301, 0.31, 2), (wrap.Quantity, wrap.RoundedQuantity, wrap.LineCount));
        var missing = trades[2].Lines.Single();
        // A material not in the master takes its name and unit from the line, and its two lines
        // sum to 1 + 2 = 3.
        Assert.Equal(("消えた材料", 3.0, "式"), (missing.Name, missing.Quantity, missing.Unit));
    }
}
