/*
 * Checks the master editing operations. MasterEdit adds, clones, moves and previews materials and
 * layout materials, and it explains why a delete is blocked. MaterialOrder moves whole trades and
 * categories within the material list. MasterNames converts between enum values and the names
 * shown on screen and in CSV. Several tests depend on the built-in library's order, codes and
 * names.
 */
using static LayoutHelper.Layout.Tests.Fixtures;

namespace LayoutHelper.Layout.Tests;

public class MasterEditTests
{
    [Fact]
    public void MasterEdit_AddsClonesMovesBlocksDeletesAndPreviews()
    {
        var project = LayoutProject.CreateNew();
        var masters = project.Masters;
        var board = masters.Materials[0];

        // The new material goes in right after the one passed in and copies its trade, category
        // and unit. It takes the next free code after 0030.
        var added = MasterEdit.AddMaterial(masters, board);
        Assert.Same(added, masters.Materials[1]);
        Assert.Equal(("0031", "内装工事", "ボード", "枚"), (added.Code, added.Trade, added.Category, added.UnitName));
        // A clone gets a new id, a suffixed name and the next code, 0032, but keeps the original's
        // spec.
        var clone = MasterEdit.CloneMaterial(masters, board);
        Assert.Equal(("石膏ボード のコピー", "0032", board.Spec), (clone.Name, clone.Code, clone.Spec));
        Assert.NotEqual(board.Id, clone.Id);

        Assert.True(MasterEdit.MoveMaterial(masters, board, 1));
        Assert.Same(board, masters.Materials[1]);
        var cloth = masters.Materials.Single(m => m.Name == "ビニルクロス");
        // A move that would cross into another category is refused and returns false.
        Assert.False(MasterEdit.MoveMaterial(masters, cloth, -1));   // the row above is another category

        var screw = masters.Materials.Single(m => m.Name == "ビス");
        // The blocking message lists every layout material whose rules use the material. An unused
        // material returns null, meaning it may be deleted.
        Assert.Equal("「ビス」は割付材 石膏ボード 12.5 910×1820・ケイカル板 6 910×1820 の展開ルールで使っています。先にそちらから外してください。",
            MasterEdit.MaterialDeleteBlocked(masters, screw));
        Assert.Null(MasterEdit.MaterialDeleteBlocked(masters, added));
        var wall = Wall(project, 3600, 2400, Library.GypsumBoard);
        // A layout material is blocked from deletion while any layer uses it, and the message
        // names the storey, surface and layer.
        Assert.Equal($"「{Library.GypsumBoard}」は 1階 {wall.Name} 層1 で使っています。先に層の割付材を替えてください。",
            MasterEdit.LayoutMaterialDeleteBlocked(project, Master(project, Library.GypsumBoard)));

        // The sample wall is 3000 wide: joints on the centre leave 590 at both ends.
        var preview = MasterEdit.Preview(masters, Master(project, Library.GypsumBoard));
        // 590+910+910+590 = 3000 gives 4 columns, so the result of 8 means 2 rows.
        Assert.Equal(8, preview.Lines[0].Result);
        Assert.Equal(AxisBaseMode.CenterJoint, preview.Layout.ChosenBaseU);
    }

    [Fact]
    public void LayoutMaterials_GetUniqueNamesAndTheirOrderFollowsTheList()
    {
        var masters = Library.Create();
        var first = MasterEdit.AddLayoutMaterial(masters, null);
        var second = MasterEdit.AddLayoutMaterial(masters, masters.LayoutMaterials[0]);
        Assert.Equal(("新しい割付材", "新しい割付材 2"), (first.Name, second.Name));
        // After an insert the Order values are renumbered 0..n-1, so Order matches each item's
        // list position.
        Assert.Equal(Enumerable.Range(0, masters.LayoutMaterials.Count), masters.LayoutMaterials.Select(m => m.Order));
        Assert.Equal(1, second.Order);

        var gypsum = masters.LayoutMaterials[0];
        var copy = MasterEdit.CloneLayoutMaterial(masters, gypsum);
        Assert.Equal(gypsum.Name + " のコピー", copy.Name);
        // A cloned layout material gets fresh rule ids but points at the same materials.
        Assert.Empty(copy.Rules.Select(r => r.Id).Intersect(gypsum.Rules.Select(r => r.Id)));
        Assert.Equal(gypsum.Rules.Select(r => r.MaterialId), copy.Rules.Select(r => r.MaterialId));

        // The first item cannot move up. Moving it by 2 succeeds, and its Order follows the new
        // position.
        Assert.False(MasterEdit.MoveLayoutMaterial(masters, gypsum, -1));
        Assert.True(MasterEdit.MoveLayoutMaterial(masters, gypsum, 2));
        Assert.Equal(2, gypsum.Order);
    }

    [Fact]
    public void MaterialOrder_MovesWholeTradesAndCategories()
    {
        var masters = Library.Create();
        // Trades and categories are listed in the order they first appear in the material list.
        Assert.Equal(["内装工事", "タイル工事", "シーリング工事", "外装工事"], MaterialOrder.Trades(masters));
        Assert.Equal(["ボード", "クロス", "床"], MaterialOrder.Categories(masters, "内装工事"));

        // Moving the first trade up, or by 0, is not allowed.
        Assert.False(MaterialOrder.CanMove(masters, "内装工事", null, -1));
        Assert.False(MaterialOrder.CanMove(masters, "内装工事", null, 0));
        // Moving a trade moves all of its materials, so the list now starts with the next trade's
        // first material.
        Assert.True(MaterialOrder.Move(masters, "内装工事", null, 1));
        Assert.Equal(["タイル工事", "内装工事", "シーリング工事", "外装工事"], MaterialOrder.Trades(masters));
        Assert.Equal("磁器質タイル", masters.Materials[0].Name);

        // A category moves within its trade only. The index lookups reflect the new order.
        Assert.True(MaterialOrder.Move(masters, "内装工事", "床", -1));
        Assert.Equal(["ボード", "床", "クロス"], MaterialOrder.Categories(masters, "内装工事"));
        Assert.Equal(2, MaterialOrder.CategoryIndex(masters, "内装工事", "クロス"));
        Assert.Equal(1, MaterialOrder.TradeIndex(masters, "内装工事"));
    }

    [Fact]
    public void MasterNames_ShowAndReadTheNamesOnScreenAndInCsv()
    {
        var rule = new LayoutRule();
        // A new rule shows as the stack pattern, and setting a name sets both Pattern and
        // StaggerColumns.
        Assert.Equal("芋目地", MasterNames.PatternOf(rule));
        MasterNames.SetPattern(rule, "馬目地（列ごと）");
        Assert.Equal((StaggerPattern.Running, true), (rule.Pattern, rule.StaggerColumns));
        Assert.Equal("馬目地（列ごと）", MasterNames.PatternOf(rule));
        MasterNames.SetPattern(rule, "不明");
        // An unknown pattern name resets to Stack with no column stagger.
        Assert.Equal((StaggerPattern.Stack, false), (rule.Pattern, rule.StaggerColumns));

        // Names are trimmed before matching, and an unknown kind falls back to Panel.
        Assert.Equal(RoundMode.Nearest, MasterNames.Round(" 四捨五入 "));
        Assert.Equal(LayoutKind.Panel, MasterNames.Kind("不明"));
        Assert.Equal("梁型", MasterNames.Of(SurfacePart.Beam));
        // An enum value with no name shows as the "none" label instead of throwing.
        Assert.Equal("なし", MasterNames.Of((EdgeKind)9));
        Assert.True(MasterNames.Bool("TRUE", false));
        Assert.False(MasterNames.Bool("いいえ", true));
        // Bool reads yes and no words, and returns the given default for a blank cell.
        Assert.True(MasterNames.Bool(" ", true));
    }
}
