/*
 * Checks LayoutEngine.Run, which lays one material over one surface under a rule and returns
 * pieces, strips or joints, quantities keyed by symbol, and warnings. Panels and tiles go on a
 * grid from a base chosen on each axis, with cut and irregular pieces where the grid meets the
 * outline or a hole. Cloth is laid as strips packed into rolls, and joint-only materials get
 * joints at their pitch. Where the input gives nothing to lay, Run returns warnings and no pieces.
 */
using static LayoutHelper.Layout.Tests.Fixtures;

namespace LayoutHelper.Layout.Tests;

public class LayoutEngineTests
{
    /// <summary>
    /// 910×1820 panels unless another size is given.
    /// </summary>
    private static LayoutMaterialSpec Board(double w = 910, double h = 1820) =>
        new() { Kind = LayoutKind.Panel, PieceWidth = w, PieceHeight = h };

    private static LayoutSurface Surface(double w, double h) => new() { Name = "面", Outline = Rect(0, 0, w, h) };

    [Fact]
    public void Run_LaysBoardsAroundADoorAndPlansTheOffcuts()
    {
        var project = LayoutProject.CreateNew();
        var wall = WallWithDoor(project);
        var gypsum = Master(project, Library.GypsumBoard);

        // Gypsum board's spec and rule come from the project's masters and are laid on the wall,
        // with its door as a hole.
        var result = LayoutEngine.Run(wall.ToSurface(), gypsum.Spec, gypsum.Rule);

        // Columns 0, 910, 1820, 2730 (870 wide); rows 1820 and 580; the door takes 1350..2250 × 0..2000.
        Assert.Equal(1, Q(result, "Nf"));
        Assert.Equal(7, Q(result, "Nc"));
        // N counts full and cut pieces together: 1 + 7 = 8.
        Assert.Equal(8, Q(result, "N"));
        Assert.Equal(8, result.Pieces.Count);
        Assert.Equal(2, result.Pieces.Count(p => p.Kind == PieceKind.Irregular));
        // 3.6 × 2.4 = 8.64 m², less the 0.9 × 2.0 door: 6.84.
        Assert.Equal(6.84, Q(result, "A"), 6);
        Assert.Equal(5.2, Q(result, "Lv"), 6);   // 2400 + 400 above the door + 2400
        Assert.Equal(2.7, Q(result, "Lh"), 6);   // 3600 less the door's 900
        // Cuts 870×1820, 480×1820, 440×1820 take a board each, three 910×580 share one, 870×580 one more.
        Assert.Equal(5, result.Offcut!.SheetCount);
        Assert.Equal(6, Q(result, "Nr"));
        Assert.Empty(result.Warnings);
    }

    [Fact]
    public void Run_WarnsAndLaysNothingWithoutAnOutlineOrPieceSizes()
    {
        var line = new LayoutSurface { Outline = [new(0, 0), new(1000, 0)] };
        var flat = LayoutEngine.Run(line, Board(), new LayoutRule());
        // Two points enclose no area, so Run warns and gives no quantities at all.
        Assert.Equal("面の外形が 3 点に満たないため割り付けられません", Assert.Single(flat.Warnings));
        Assert.Empty(flat.Quantities);

        var sizeless = LayoutEngine.Run(Surface(1000, 1000), Board(0, 0), new LayoutRule());
        Assert.Contains("割付材の寸法が入っていません", sizeless.Warnings);
        Assert.Empty(sizeless.Pieces);

        // 10×10 pieces over 100 m by 100 m would far exceed the count the warning names, so none
        // are laid.
        var many = LayoutEngine.Run(Surface(100000, 100000), Board(10, 10), new LayoutRule());
        Assert.Contains(many.Warnings, w => w.Contains("20,000"));
        Assert.Empty(many.Pieces);
    }

    [Fact]
    public void MinimumEdge_SwitchesToCenterJointOrOnlyWarns()
    {
        // 3000 from the left leaves 270; joints on the centre leave 590 at both ends.
        var rule = new LayoutRule { MinEdgeMm = 300 };
        var auto = LayoutEngine.Run(Surface(3000, 1820), Board(), rule);
        // 3000 holds three 910 boards with 270 left, under the 300 minimum; a joint on the centre
        // leaves (3000 − 2 × 910) / 2 = 590 at each end.
        Assert.Equal(AxisBaseMode.CenterJoint, auto.ChosenBaseU);
        Assert.Equal((590, 590), auto.EdgesH!.Value);
        Assert.Contains("横の端の切物が 270mm になるため、目地芯振分けに変えました（端 590mm）", auto.Warnings);

        rule.AutoMinEdge = false;
        var fixedBase = LayoutEngine.Run(Surface(3000, 1820), Board(), rule);
        // With AutoMinEdge off the base stays at the start, and Run only warns.
        Assert.Equal(AxisBaseMode.FromStart, fixedBase.ChosenBaseU);
        Assert.Contains("横の端の切物が 270mm で、最小寸法 300mm を割っています", fixedBase.Warnings);

        // A 1000 wide surface holds one full board from the left; no split keeps one.
        var narrow = LayoutEngine.Run(Surface(1000, 1820), Board(),
            new LayoutRule { MinEdgeMm = 300, KeepFullWhenNarrow = true });
        // KeepFullWhenNarrow keeps the start base and says why in the warning.
        Assert.Equal(AxisBaseMode.FromStart, narrow.ChosenBaseU);
        Assert.Contains(narrow.Warnings, w => w.EndsWith("（狭い面は定尺を使うため、振分けに変えていません）"));
    }

    [Theory]
    [InlineData(AxisBaseMode.FromStart, 910, 270)]
    [InlineData(AxisBaseMode.FromEnd, 270, 910)]
    [InlineData(AxisBaseMode.CenterPiece, 135, 135)]
    [InlineData(AxisBaseMode.Point, 100, 170)]
    public void BaseModes_PlaceTheCutsAtTheEnds(AxisBaseMode mode, double start, double end)
    {
        var rule = new LayoutRule { BaseU = mode, BasePoint = new Pt(100, 0) };
        // On 3000: FromStart gives 910 then 270; CenterPiece centres a board, (3000 − 910) / 2 =
        // 1045 each side, leaving 1045 − 910 = 135; Point puts a joint at x = 100, so the last
        // board ends at 2830 and 170 is left.
        var result = LayoutEngine.Run(Surface(3000, 1820), Board(), rule);
        Assert.Equal(start, result.EdgesH!.Value.H, 6);
        Assert.Equal(end, result.EdgesH!.Value.V, 6);
    }

    [Fact]
    public void VerticalJoints_ReachTheBottomEdgeWhenItFallsInAJointGap()
    {
        var spec = Board(910, 1200);
        spec.JointWidth = 10;
        // Rows from the top: 1200 + 10 + 1200 + 8, so the bottom edge lies in the lower joint gap.
        var result = LayoutEngine.Run(Surface(1830, 2418), spec, new LayoutRule { BaseV = AxisBaseMode.FromEnd });
        // The one vertical joint, in 1830 = 910 + 10 + 910, runs the full 2.418 m rather than
        // stopping at the last board.
        Assert.Equal(2.418, Q(result, "Lv"), 6);
    }

    [Fact]
    public void Margins_NarrowTheRegionAndCornerMaterialAddsToThem()
    {
        var rule = new LayoutRule { MarginLeft = 100, MarginRight = 100 };
        var margins = LayoutEngine.Run(Surface(3000, 1820), Board(), rule);
        // 100 off each side leaves 2800 × 1820, so Ac is 2.8 × 1.82 m².
        Assert.Equal(2.8 * 1.82, Q(margins, "Ac"), 6);

        var none = LayoutEngine.Run(Surface(3000, 1820), Board(), new LayoutRule { MarginLeft = 1500, MarginRight = 1500 });
        // 1500 + 1500 leaves nothing of 3000.
        Assert.Contains("余幅を引くと割り付ける範囲が残りません", none.Warnings);

        // The left edge (edge 3) is an outside corner with a 75 mm corner piece.
        var surface = new LayoutSurface
        {
            Outline = Rect(0, 0, 1000, 500),
            EdgeKinds = [EdgeKind.None, EdgeKind.None, EdgeKind.None, EdgeKind.OutsideCorner],
        };
        var spec = Board(1000, 500);
        spec.OutsideCornerWidthMm = 75;
        var corner = LayoutEngine.Run(surface, spec, new LayoutRule());
        // The 1000 wide board loses the 75 mm corner piece: 925.
        Assert.Equal(925, Assert.Single(corner.Pieces).WidthMm, 6);
        // The corner is a world side: turned 90°, the layout still starts 75 in from the left.
        var turned = LayoutEngine.Run(surface, spec, new LayoutRule { AngleDeg = 90 });
        Assert.Equal(75, turned.Pieces.SelectMany(p => p.Shape).Min(p => p.X), 6);

        var angled = LayoutEngine.Run(surface, spec, new LayoutRule { AngleDeg = 45 });
        // At 45° the corner width is not taken off, and Run says so.
        Assert.Contains("斜め張りなので、出隅コーナー材の幅を引いていません", angled.Warnings);
    }

    [Fact]
    public void RunningBond_ShiftsEveryOtherRowByHalfAPiece()
    {
        var result = LayoutEngine.Run(Surface(2000, 1000), Board(1000, 500),
            new LayoutRule { Pattern = StaggerPattern.Running });

        // Row 0: two full pieces; row 1: 500 | 1000 | 500.
        Assert.Equal(3, Q(result, "Nf"));
        Assert.Equal(2, Q(result, "Nc"));
        Assert.All(result.Pieces.Where(p => p.Kind == PieceKind.Cut), p => Assert.Equal(500, p.WidthMm, 6));
        // Row 0 has a joint at 1000 and row 1 at 500 and 1500, each 500 high, so 1.5 m; the one
        // horizontal joint runs 2000, so 2.0 m.
        Assert.Equal(1.5, Q(result, "Lv"), 6);
        Assert.Equal(2.0, Q(result, "Lh"), 6);
    }

    [Fact]
    public void Strips_AreLaidAlongTheWidthAndPackedIntoRolls()
    {
        var project = LayoutProject.CreateNew();
        var cloth = Master(project, Library.VinylCloth);
        var result = LayoutEngine.Run(Surface(3600, 2400), cloth.Spec, cloth.Rule);

        // 920 + 920 + 920 + 840 across, each 2400 long and cut at 2400 + allowance 100.
        Assert.Equal(4, Q(result, "Ns"));
        // Four strips each cut at 2400 + 100 = 2500 make 10 m on one roll; the three seams, 2400
        // high each, give Lv 7.2.
        Assert.Equal(10, Q(result, "Ls"), 6);
        Assert.Equal(1, Q(result, "Nroll"));
        Assert.Equal(7.2, Q(result, "Lv"), 6);
        Assert.All(result.Strips, s => Assert.Equal(2400, s.SpanMm, 6));
    }

    [Fact]
    public void PackRolls_GivesAStripLongerThanARollItsOwnRolls()
    {
        var result = new LayoutResult();
        // 2500 takes 3 rolls of its own; 800 and 300 do not fit one 1000 roll together.
        Assert.Equal(5, LayoutEngine.PackRolls([300, 2500, 800], 1000, result));
        Assert.Single(result.Warnings);
        // 600 + 300 + 100 fills one 1000 roll exactly; a roll length of 0 gives 0.
        Assert.Equal(1, LayoutEngine.PackRolls([600, 300, 100], 1000));
        Assert.Equal(0, LayoutEngine.PackRolls([600], 0));
    }

    [Fact]
    public void JointsOnly_DrawsJointsAtThePitchAndWarnsWithoutOne()
    {
        var project = LayoutProject.CreateNew();
        var seal = Master(project, Library.SealJoint);
        var result = LayoutEngine.Run(Surface(3600, 2400), seal.Spec, seal.Rule);
        Assert.Equal(3, result.Joints.Count);   // 910, 1820, 2730
        // Three joints each 2400 high make 7.2 m; there are no horizontal joints.
        Assert.Equal(7.2, Q(result, "Lj"), 6);
        Assert.Equal(0, Q(result, "Lh"));

        var bare = LayoutEngine.Run(Surface(3600, 2400), new LayoutMaterialSpec { Kind = LayoutKind.JointOnly }, new LayoutRule());
        // Without a pitch Run warns and draws nothing.
        Assert.Contains("目地のピッチが入っていません", bare.Warnings);
        Assert.Empty(bare.Joints);
    }

    [Fact]
    public void EdgeQuantities_CountCornersTrimsAndTheOpeningPerimeter()
    {
        var surface = new LayoutSurface
        {
            Outline = Rect(0, 0, 3600, 2400),
            EdgeKinds = [EdgeKind.Trim, EdgeKind.OutsideCorner, EdgeKind.None, EdgeKind.InsideCorner],
            Holes = [new LayoutHole { Name = "ドア", Outline = Rect(1350, 0, 2250, 2000) }],
        };
        var spec = new LayoutMaterialSpec
        {
            Kind = LayoutKind.Tile, PieceWidth = 95, PieceHeight = 95, JointWidth = 5,
            OutsideCornerPieceMm = 100, OpeningTrimPieceMm = 1000, PiecesPerCase = 40,
        };
        var result = LayoutEngine.Run(surface, spec, new LayoutRule());

        // The bottom edge loses the door's 900; the door's bottom lies on the outline.
        Assert.Equal(2.7, Q(result, "Ltrim"), 6);
        // Edge 1, the outside corner, is 2400 long, 24 pieces at 100; the inside corner on edge 3
        // gives Lin but no Nin, since the spec sets no inside piece size.
        Assert.Equal(2.4, Q(result, "Lout"), 6);
        Assert.Equal(24, Q(result, "Nout"));
        Assert.Equal(2.4, Q(result, "Lin"), 6);
        Assert.False(result.Quantities.ContainsKey("Nin"));
        // The door's two sides and top: 2000 + 900 + 2000 = 4.9 m.
        Assert.Equal(4.9, Q(result, "Lo"), 6);
        Assert.Equal(5, Q(result, "No"));   // per side: 2000 → 2, 900 → 1, 2000 → 2
        // Ncase is N over the 40 pieces in a case.
        Assert.Equal(Q(result, "N") / 40, Q(result, "Ncase"), 3);
    }

    [Fact]
    public void Holes_ThatAreBrokenOutsideOrOverlappingAreReported()
    {
        var surface = new LayoutSurface
        {
            Outline = Rect(0, 0, 2000, 2000),
            Holes =
            [
                new LayoutHole { Name = "A", Outline = Rect(100, 100, 500, 500) },
                new LayoutHole { Name = "B", Outline = Rect(400, 400, 800, 800) },
                new LayoutHole { Outline = Rect(1800, 1800, 2200, 2200) },
                new LayoutHole { Name = "D", Outline = [new(0, 0), new(10, 10)] },
            ],
        };
        var result = LayoutEngine.Run(surface, Board(), new LayoutRule());
        // A and B share 400..500 both ways.
        Assert.Contains("除外「A」と「B」が重なっています（二重に引かれます）", result.Warnings);
        // The third hole has no name and is reported as 除外1; it runs past the 2000 outline to
        // 2200.
        Assert.Contains("除外「除外1」が面の外に出ています（面積と枚数が合わなくなります）", result.Warnings);
        Assert.Contains("除外「D」が 3 点に満たないため使いません", result.Warnings);
    }
}
