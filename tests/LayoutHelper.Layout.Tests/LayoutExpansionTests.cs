/*
 * Checks how a layer's layout material becomes detail lines. Expand takes a surface, a layer and
 * the masters, lays out the pieces, and evaluates each enabled rule's base expression against
 * quantities from that layout. It returns the lines together with warnings. Other tests check that
 * layer overrides of spec and rule change only that layer's effective layout until it is reset.
 * BaseExpression.TryEvaluate is tested on its own for precedence, full-width signs, division by
 * zero and unfinished input.
 */
using static LayoutHelper.Layout.Tests.Fixtures;

namespace LayoutHelper.Layout.Tests;

public class LayoutExpansionTests
{
    [Fact]
    public void Expand_TurnsTheGypsumLayerIntoDetailLines()
    {
        var project = LayoutProject.CreateNew();
        var wall = WallWithDoor(project);

        var expansion = LayoutExpansion.Expand(Beams.EngineSurface(project, wall), wall.Layers[0], project.Masters);

        Assert.Equal(["石膏ボード t12.5 910×1820", "ビス", "ジョイントテープ", "パテ処理"],
            expansion.Lines.Select(l => l.Name));
        var boards = expansion.Lines[0];
        // Formula keeps the bracketed labels of each term, and FormulaClean drops them. Both give
        // 1 full board plus 7 cut boards, which is the Quantity of 8.
        Assert.Equal("1[定尺]+7[切物]", boards.Formula);
        Assert.Equal("1+7", boards.FormulaClean);
        Assert.Equal(8, boards.Quantity);
        Assert.Equal("枚", boards.UnitName);
        Assert.Equal(171, expansion.Lines[1].Quantity, 6);   // 6.84 m2 × 25
        // Order numbers the lines from 0 in the sequence the rules produced them.
        Assert.Equal([0, 1, 2, 3], expansion.Lines.Select(l => l.Order));
        Assert.All(expansion.Lines, l => Assert.Equal(wall.Layers[0].Id, l.LayerId));
    }

    [Fact]
    public void Lines_BracketAProductDividedByAndNameABlankOrMissingSurface()
    {
        var masters = Library.Create();
        var board = masters.LayoutMaterial(Library.LayoutMaterialId(Library.GypsumBoard))!;
        // Lj/A divides joint length by area, so the formula text shows how each symbol was filled
        // in.
        board.Rules[0].BaseExpression = "Lj/A";
        // A name of a single space counts as blank, so the line's surface name falls back to the
        // default label asserted below.
        var surface = new LayoutSurface { Name = " ", Outline = Rect(0, 0, 3600, 2400) };

        var line = LayoutExpansion.Expand(surface, new LayoutLayer { LayoutMaterialId = board.Id }, masters).Lines[0];

        // Lj expands to the vertical plus horizontal joint lengths in metres, and A to width times
        // height: (7.2+3.6)/(3.6*2.4) = 10.8/8.64 = 1.25.
        Assert.Equal("(7.2[縦目地]+3.6[横目地])/(3.6*2.4[面])", line.Formula);
        Assert.Equal(1.25, line.Result, 6);
        Assert.Equal("面", line.SurfaceName);

        // A layout passed in stands in for a missing surface.
        var layer = new LayoutLayer { LayoutMaterialId = board.Id };
        var layout = LayoutExpansion.Layout(surface, layer, board);
        Assert.Equal("面", LayoutExpansion.Expand(null, layer, masters, layout).Lines[0].SurfaceName);
    }

    [Fact]
    public void LayerOverrides_ChangeOnlyThisLayerUntilReset()
    {
        var project = LayoutProject.CreateNew();
        var wall = Wall(project, 3600, 2400, Library.GypsumBoard);
        var layer = wall.Layers[0];
        var gypsum = Master(project, Library.GypsumBoard);
        // Q reads the "N" quantity from a fresh layout each call, so every assertion sees the
        // layer's current overrides.
        double Boards() => Q(LayoutExpansion.Layout(wall.ToSurface(), layer, gypsum), "N");

        Assert.Equal(8, Boards());   // 4 columns × 2 rows
        layer.EditSpec(gypsum, s => s.PieceWidth = 600);
        Assert.Equal(12, Boards());  // 6 columns × 2 rows
        // EditSpec changed only the layer's copy, so the master's spec keeps its 910 width.
        Assert.Equal(910, gypsum.Spec.PieceWidth);

        layer.MoveBasePoint(gypsum, new Pt(455, 0));
        var rule = layer.EffectiveRule(gypsum);
        // Moving the base point switches both axes of the layer's effective rule to Point mode,
        // while the master rule stays FromStart.
        Assert.Equal((AxisBaseMode.Point, AxisBaseMode.Point), (rule.BaseU, rule.BaseV));
        Assert.Equal(new Pt(455, 0), rule.BasePoint);
        Assert.Equal(AxisBaseMode.FromStart, gypsum.Rule.BaseU);
        layer.EditRule(gypsum, r => r.BasePoint = new Pt(100, 0));
        // Editing the rule's BasePoint is mirrored onto the layer's own BasePoint.
        Assert.Equal(new Pt(100, 0), layer.BasePoint);
        Assert.Equal(new Pt(100, 0), layer.EffectiveRule(gypsum).BasePoint);

        layer.ResetToMaterial();
        Assert.Null(layer.RuleOverride);
        Assert.Equal(8, Boards());
    }

    [Fact]
    public void Rules_ThatAreDisabledBrokenOrPointAtAMissingMaterialGiveNoLine()
    {
        var masters = Library.Create();
        var board = masters.LayoutMaterial(Library.LayoutMaterialId(Library.GypsumBoard))!;
        board.LossPercent = 5;
        board.Rules[0].Coefficient1 = 0;
        board.Rules[1].Enabled = false;
        board.Rules[2].BaseExpression = "Lv+(Lh";
        board.Rules[3].MaterialId = Guid.NewGuid();
        var layer = new LayoutLayer { LayoutMaterialId = board.Id };

        var expansion = LayoutExpansion.Expand(MasterEdit.SampleSurface(), layer, masters);

        // Of the four rules, three drop out: rule 1 is disabled, rule 2 has a broken expression
        // and rule 3 names a material that is not in the master. Only the last two produce
        // warnings.
        var line = Assert.Single(expansion.Lines);
        Assert.Equal(1, line.Coefficient1);      // 0 reads as 1
        Assert.Equal(1.05, line.Coefficient2);   // no Coefficient2: the layout material's loss
        Assert.Contains(expansion.Warnings, w => w.Contains("「Lv+(Lh」を計算できません（カッコが閉じていません。）"));
        Assert.Contains(expansion.Warnings, w => w.EndsWith("の展開ルールに、無くなった材料が指定されています"));

        // A layer whose layout material is missing gives exactly one warning, no lines and an
        // empty layout.
        var gone = LayoutExpansion.Expand(MasterEdit.SampleSurface(), new LayoutLayer { LayoutMaterialId = Guid.NewGuid() }, masters);
        Assert.Equal("層の割付材がマスタにありません", Assert.Single(gone.Warnings));
        Assert.Empty(gone.Lines);
        Assert.Empty(gone.Layout.Pieces);
    }

    [Fact]
    public void Tile_WithoutPiecesPerCaseGivesNoCaseLine()
    {
        var masters = Library.Create();
        var tile = masters.LayoutMaterial(Library.LayoutMaterialId(Library.Tile100))!;
        var layer = new LayoutLayer { LayoutMaterialId = tile.Id };
        var surface = new LayoutSurface { Name = "床", Outline = Rect(0, 0, 1000, 1000) };

        var without = LayoutExpansion.Expand(surface, layer, masters);
        Assert.DoesNotContain(without.Lines, l => l.Name.Contains("ケース"));
        // Without a pieces-per-case value, the case line is dropped and a warning says why, rather
        // than dividing by an empty count.
        Assert.Contains(without.Warnings, w => w.Contains("入数が入っていないので、ケース数の行は出しません"));

        layer.EditSpec(tile, s => s.PiecesPerCase = 50);
        var with = LayoutExpansion.Expand(surface, layer, masters);
        Assert.Equal(2, with.Lines.Single(l => l.Name.Contains("ケース")).Result);   // 100 tiles / 50
    }

    [Fact]
    public void TryEvaluate_FollowsPrecedenceAndReadsFullWidthSigns()
    {
        var values = new Dictionary<string, Qty> { ["A"] = Qty.Number(3), ["Lv"] = Qty.Number(1) };

        // Multiplication binds first: 3*2+1 = 7.
        Assert.True(BaseExpression.TryEvaluate("A*2+Lv", values, out var sum, out _));
        Assert.Equal(7, sum.Value);
        // Full-width brackets and × are read as ( ) and *. Text shows the expression with the
        // values put in and the unknown term left out.
        Assert.True(BaseExpression.TryEvaluate("（A+Lv）×2-Nf", values, out var bracket, out _));
        Assert.Equal(8, bracket.Value);   // an unknown symbol reads as nothing
        Assert.Equal("(3+1)*2", bracket.Text);
        // Dividing by zero still parses, but yields an empty quantity instead of a number.
        Assert.True(BaseExpression.TryEvaluate("A/0", values, out var byZero, out _));
        Assert.True(byZero.IsEmpty);
        // A trailing operator fails, and the error text explains where parsing stopped.
        Assert.False(BaseExpression.TryEvaluate("A*", values, out _, out var error));
        Assert.Equal("式が途中で終わっています。", error);
    }
}
