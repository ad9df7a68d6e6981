/*
 * Lays out a polygonal surface, with holes cut out of it, for panels or tiles, rolls or sheets, or
 * bare joint lines, and fills a LayoutResult with pieces, strips, joint lines, quantities and
 * warnings. Run checks the outline and holes, records the surface quantities, and widens the
 * margins for outside-corner trims. It then dispatches by material kind. Each layout works in a
 * local Frame rotated by the rule angle and, for panels, possibly transposed. Region gives the
 * margin-reduced local bounds, ChooseAxis picks a start phase per axis, and grid cells are clipped
 * against the world outline. Joint lines are trimmed to the outline and holes by ClipToRegion, and
 * problems are reported as warnings rather than thrown.
 */
namespace LayoutHelper.Layout;

/// <summary>
/// 面を割り付ける計算。
/// </summary>
public static class LayoutEngine
{
    /// <summary>この数を超える割り付けはしない（作図が止まるため）。</summary>
    public const int MaxPieces = 20000;

    /// <summary>目地の上に乗る端材・面の外周に接する切物とみなす距離（mm）。</summary>
    public const double BoundaryTolerance = 0.5;

    /// <summary>この面積より小さい切物・施工面積の差は数えない（mm2）。</summary>
    public const double AreaTolerance = 1.0;

    /// <summary>
    /// Tolerance for floating comparisons, used both for millimetre lengths and for 0–1 segment
    /// parameters.
    /// </summary>
    private const double Eps = 1e-6;

    /// <summary>切物でも定尺規格と長辺が見分かれない大きさ（上・下に目地）。</summary>
    public const double DefaultFullToleranceMm = 2.0;

    public static LayoutResult Run(
        LayoutSurface surface, LayoutMaterialSpec material, LayoutRule rule,
        double fullToleranceMm = DefaultFullToleranceMm)
    {
        // ChosenBase starts as the requested modes, so an early return still reports them; the
        // panel and strip layouts overwrite them with what ChooseAxis picked.
        var result = new LayoutResult
        {
            ChosenBaseU = rule.BaseU,
            ChosenBaseV = rule.BaseV,
        };
        // With fewer than three points nothing else runs, so the result holds this warning and no
        // quantities.
        if (surface.Outline.Count < 3)
        {
            result.Warnings.Add("面の外形が 3 点に満たないため割り付けられません");
            return result;
        }
        // CheckHoles only warns; bad holes are not removed here. Region.Of separately drops holes
        // with fewer than three points from the layout itself.
        CheckHoles(surface, result);
        // Surface quantities are taken before any margins are applied, so area, perimeter and edge
        // lengths describe the whole surface, not the laid-out part.
        AddSurfaceQuantities(surface, material, result);
        if (material.Kind != LayoutKind.JointOnly)
        {
            // Joint-only layouts skip this because they produce no pieces that a corner trim would
            // displace.
            rule = WithCornerMargins(surface, material, rule, result);
        }

        // A kind not listed here leaves the result with only the surface quantities and no layout.
        switch (material.Kind)
        {
            case LayoutKind.Panel:
            case LayoutKind.Tile:
                LayPanels(surface, material, rule, result, fullToleranceMm);
                break;
            case LayoutKind.Roll:
            case LayoutKind.Sheet:
                LayStrips(surface, material, rule, result);
                break;
            case LayoutKind.JointOnly:
                LayJoints(surface, material, rule, result);
                break;
        }
        return result;
    }

    /// <summary>
    /// 長方形を碁盤目に並べ、外周と除外の輪郭をかすめる枠で切る。
    /// 網・見切りの長さは目地の中心で取る。
    /// </summary>
    private static void LayPanels(
        LayoutSurface surface, LayoutMaterialSpec m, LayoutRule rule,
        LayoutResult result, double fullToleranceMm)
    {
        // Transposed frames are used only for running bond with staggered columns. Swapping local
        // axes makes the stagger always run along local U, so the row loop below needs no second
        // case.
        bool tb = rule.Pattern == StaggerPattern.Running && rule.StaggerColumns;
        var frame = new Frame(rule.AngleDeg, tb);

        // 割り付けの軸（local u）に採る辺の長さと直交辺の長さ。
        // 列ずらしはU軸に置く
        double sideU = rule.Turned ? m.PieceHeight : m.PieceWidth;
        double sideV = rule.Turned ? m.PieceWidth : m.PieceHeight;
        // In a transposed frame local U is the world vertical, so U takes the piece's vertical
        // side and V its horizontal side.
        double U = tb ? sideV : sideU;
        double V = tb ? sideU : sideV;
        // Both directions use the same joint width; a negative width is treated as zero.
        double gU = Math.Max(0, m.JointWidth);
        double gV = Math.Max(0, m.JointWidth);
        // Sizes under 1 mm are taken as not entered.
        if (U < 1 || V < 1)
        {
            result.Warnings.Add("割付材の寸法が入っていません");
            return;
        }

        var region = Region.Of(surface, frame, tb, rule);
        if (!region.HasArea)
        {
            result.Warnings.Add("余幅を引くと割り付ける範囲が残りません");
            return;
        }

        // Pitch is one piece plus one joint; for example, 600 + 10 gives 610.
        double pitchU = U + gU;
        double pitchV = V + gV;
        // Axis names in warnings follow the world direction, so they swap when the frame is
        // transposed.
        string nameU = tb ? "縦" : "横";
        string nameV = tb ? "横" : "縦";
        var basePt = frame.ToLocal(rule.BasePoint);
        var (modeU, phaseU) = ChooseAxis(
            result, nameU, tb ? rule.BaseV : rule.BaseU, region.Lo, region.Hi, U, gU,
            basePt.X, rule.MinEdgeMm, rule.AutoMinEdge, rule.KeepFullWhenNarrow);
        var (modeV, phaseV) = ChooseAxis(
            result, nameV, tb ? rule.BaseU : rule.BaseV, region.VLo, region.VHi, V, gV,
            basePt.Y, rule.MinEdgeMm, rule.AutoMinEdge, rule.KeepFullWhenNarrow);
        result.ChosenBaseU = tb ? modeV : modeU;
        result.ChosenBaseV = tb ? modeU : modeV;

        // Counts are estimated before any loop runs, with two extra for the part pieces at both
        // ends. Example: 6000 mm over pitch 610 gives ceil(9.84) + 2 = 12 columns.
        double cols = Math.Ceiling((region.Hi - region.Lo) / pitchU) + 2;
        double rows = Math.Ceiling((region.VHi - region.VLo) / pitchV) + 2;
        if (cols * rows > MaxPieces)
        {
            result.Warnings.Add($"割り付ける枚数が {MaxPieces:#,0} 枚を超えるため割り付けません（基準寸法と割付材の寸法を確かめてください）");
            return;
        }

        // Only running bond staggers; a stagger of zero or less means half a pitch.
        double stagger = rule.Pattern == StaggerPattern.Running
            ? (rule.StaggerMm > 0 ? rule.StaggerMm : pitchU / 2) : 0;

        // ブロック設定: 角を基準にしたグリッド原点
        int baseRow = 0;
        // In Point mode the row that holds the base point is the unshifted row. The point is
        // clamped into the region, and VHi − 0.5 keeps a point on the top edge in the last row.
        // Example: Y 1300, phase 0, pitch 610 gives floor(2.13) = 2.
        if (modeV == AxisBaseMode.Point)
        {
            baseRow = (int)Math.Floor(
                (Math.Clamp(basePt.Y, region.VLo, region.VHi - 0.5) - phaseV) / pitchV);
        }
        // Origin and steps describe the lattice in world coordinates; StepB carries the stagger so
        // each next row is shifted along StepA.
        result.GridOrigin = frame.ToWorld(new Pt(phaseU, phaseV + baseRow * pitchV));
        result.GridStepA = frame.ToWorld(new Pt(pitchU, 0));
        result.GridStepB = frame.ToWorld(new Pt(stagger, pitchV));

        // 端板の寸法
        var (iEnd, jEnd) = Ends(phaseU, region.Lo, region.Hi, U, pitchU);
        var (vEnd, wEnd) = Ends(phaseV, region.VLo, region.VHi, V, pitchV);
        result.EdgesH = tb ? (vEnd, wEnd) : (iEnd, jEnd);
        result.EdgesV = tb ? (iEnd, jEnd) : (vEnd, wEnd);
        result.EdgesHVary = stagger > 0 && !tb;
        result.EdgesVVary = stagger > 0 && tb;

        // Nominal area; a clipped piece within AreaTolerance of it is counted as full.
        double fullArea = U * V;
        double cutArea = 0;
        var crossJoints = new List<(Pt a, Pt b, bool vertical)>();
        // One extra row on each side makes sure rows that only partly cover the region are
        // visited; rows outside it fall out at the clip checks.
        int jVMin = (int)Math.Floor((region.VLo - phaseV) / pitchV) - 1;
        int jVMax = (int)Math.Ceiling((region.VHi - phaseV) / pitchV) + 1;
        for (int jV = jVMin; jV <= jVMax; jV++)
        {
            double vBot = phaseV + jV * pitchV;
            double clipV0 = Math.Max(vBot, region.VLo);
            double clipV1 = Math.Min(vBot + V, region.VHi);
            // Centre of the horizontal joint above this row. It is added only when the row reaches
            // into the region and another row starts inside it, so no joint is drawn on the region
            // edge.
            double horizZ = vBot + V + gV / 2;
            if (vBot + V > region.VLo + Eps                       // 割付枠の下の目地には線が重複する
                && vBot + pitchV < region.VHi - BoundaryTolerance
                && horizZ > region.VLo + BoundaryTolerance && horizZ < region.VHi - BoundaryTolerance)
            {
                crossJoints.Add((
                    new Pt(region.Lo, horizZ),
                    new Pt(region.Hi, horizZ),
                    false));
            }
            // Each row is shifted by its distance from the base row, baseRow, times the
            // stagger, reduced modulo the pitch. The row holding the base point therefore keeps
            // the unshifted phase. Example: pitch 610, stagger 305, two rows away gives 610 mod
            // 610 = 0.
            double shift = phaseU + (stagger > 0 ? Mod((jV - baseRow) * stagger, pitchU) : 0);

            // One extra column on each side, for the same reason as the row range.
            int iMin = (int)Math.Floor((region.Lo - shift) / pitchU) - 1;
            int iMax = (int)Math.Ceiling((region.Hi - shift) / pitchU) + 1;
            for (int iU = iMin; iU <= iMax; iU++)
            {
                // Left edge of the piece in local U; right is the centre of the joint to its
                // right.
                double bot = shift + iU * pitchU;
                double right = bot + U + gU / 2;           // 目地の中心線
                // 区切りは外側の目地の中心に引く
                double vLineLo = vBot - gV > region.VLo + BoundaryTolerance ? Math.Max(vBot - gV / 2, region.VLo) : region.VLo;
                double vLineHi = vBot + pitchV < region.VHi - BoundaryTolerance ? Math.Min(vBot + V + gV / 2, region.VHi) : region.VHi;
                // Same rule as for horizontal joints: the line must lie strictly inside the region
                // and have a piece beyond it.
                if (clipV1 - clipV0 > Eps
                    && vLineHi - vLineLo > Eps
                    && bot + U > region.Lo + Eps                    // 割付枠の左の目地には線が重複する
                    && bot + pitchU < region.Hi - BoundaryTolerance
                    && right > region.Lo + BoundaryTolerance && right < region.Hi - BoundaryTolerance)
                {
                    // 目地線は外周・除外で切る（生地の上には線を引かない）
                    crossJoints.Add((
                        new Pt(right, vLineLo),
                        new Pt(right, vLineHi),
                        true));
                }
                double clipU0 = Math.Max(bot, region.Lo);
                double clipU1 = Math.Min(bot + U, region.Hi);
                // Cells that fall outside the margin-reduced bounds are dropped here, which is how
                // the margins reach the pieces.
                if (clipV1 - clipV0 <= Eps || clipU1 - clipU0 <= Eps) continue;
                {
                    var rect = frame.Rect(clipU0, clipU1, clipV0, clipV1);
                    // The cell rectangle is convex, so it serves as the clip window for the
                    // possibly concave outline.
                    var poly = Geo.ClipByConvex(surface.Outline, rect);
                    double rawArea = Geo.PolygonArea(poly);
                    if (rawArea < AreaTolerance) continue;        // 外周・除外に捨てられる枠
                    // 除外と重なる分は除いた正味で数える（板を穴に入れて数えない）
                    double holeArea = 0;
                    var holeBoxes = new List<Box>();
                    // Each hole is clipped to the cell separately; the clipped parts are
                    // subtracted from the area and their boxes are used to shrink the piece's
                    // measured size.
                    foreach (var h in region.Holes)
                    {
                        var hp = Geo.ClipByConvex(h, rect);
                        double ha = Geo.PolygonArea(hp);
                        if (ha < AreaTolerance) continue;
                        holeArea += ha;
                        holeBoxes.Add(Box.Of(hp, frame));
                    }
                    double pieceArea = rawArea - holeArea;
                    if (pieceArea < AreaTolerance) continue;
                    cutArea += pieceArea;
                    // Indices are reported in world column and row order, so they swap when
                    // transposed.
                    int iPanel = tb ? jV : iU, jPanel = tb ? iU : jV;
                    // The box is shrunk by holes that cut fully across the piece in one direction,
                    // so a piece trimmed by an opening reports the size that remains.
                    var box = Box.Of(poly, frame);
                    foreach (var hb in holeBoxes) box = box.Shrink(hb);
                    double uSize = Math.Max(0, box.U1 - box.U0);
                    double vSize = Math.Max(0, box.V1 - box.V0);
                    // 許容差の内に収まる切物は定尺として数える
                    double tol = Math.Max(0, fullToleranceMm);
                    // A piece with no hole in it counts as full when each side is within tol of
                    // nominal. Example: 600×300 with tol 2 and a 599×300 piece gives 599 ≥ 598 and
                    // area 179700 ≥ 598×298 − 1, so it counts as full.
                    bool fullSize = tol > 0 && holeBoxes.Count == 0
                        && uSize >= U - tol - Eps && vSize >= V - tol - Eps
                        && pieceArea >= (U - tol) * (V - tol) - AreaTolerance;
                    if (pieceArea >= fullArea - AreaTolerance || fullSize)
                    {
                        // Full pieces keep the nominal world width and height and the cell
                        // rectangle instead of the clipped outline.
                        result.Pieces.Add(new LayoutPiece(
                            PieceKind.Full, tb ? V : U, tb ? U : V, pieceArea,
                            iPanel, jPanel, rect));
                        continue;
                    }
                    // A piece is Irregular when its area differs from its bounding box by more than 1
                    // %, meaning it is not a plain rectangle. Max(…, 1) keeps tiny boxes from
                    // dividing the test down to nothing.
                    bool irregular = Math.Abs(uSize * vSize - pieceArea) > 1e-2 * Math.Max(uSize * vSize, 1);
                    // Cut pieces carry the measured size, the net area, and the outline clipped to
                    // the cell; hole shapes are not removed from that polygon.
                    result.Pieces.Add(new LayoutPiece(
                        irregular ? PieceKind.Irregular : PieceKind.Cut,
                        tb ? vSize : uSize, tb ? uSize : vSize, pieceArea,
                        iPanel, jPanel, poly));
                }
            }
        }
        // Joints are gathered in local coordinates and clipped in world coordinates once all rows
        // are done. A local vertical joint is a world horizontal one when transposed.
        foreach (var (a, b, vertical) in crossJoints)
        {
            foreach (var (p, q) in ClipToRegion(
                frame.ToWorld(a), frame.ToWorld(b), region.Outline, region.Holes))
            {
                result.Joints.Add(new LayoutLine(p, q, tb ? !vertical : vertical));
            }
        }
        // The untransposed piece sides are passed on as the sheet size for offcut planning.
        AddCountQuantities(result, cutArea, m, "縦目地", "横目地", sideU, sideV);
    }

    /// <summary>
    /// ロールを方位線に沿って並べる。
    /// 本数は面積ではなく長さの和から取る（継ぎ目の長さも算出材料）。
    /// </summary>
    private static void LayStrips(
        LayoutSurface surface, LayoutMaterialSpec m, LayoutRule rule, LayoutResult result)
    {
        // 区切りは下辺（local v）に並べる
        var frame = new Frame(rule.AngleDeg, false);
        // Strips run along local V and sit side by side along U, one roll width apart, with no
        // joint gap.
        double W = m.RollWidth;
        if (W < 1)
        {
            result.Warnings.Add("原反の有効幅が入っていません");
            return;
        }
        var region = Region.Of(surface, frame, false, rule);
        if (!region.HasArea)
        {
            result.Warnings.Add("余幅を引くと割り付ける範囲が残りません");
            return;
        }
        // Strip count is estimated from the width alone, before any clipping.
        if ((region.Hi - region.Lo) / W > MaxPieces)
        {
            result.Warnings.Add($"ストリップが {MaxPieces:#,0} 本を超えるため割り付けません");
            return;
        }

        var basePt = frame.ToLocal(rule.BasePoint);
        // Gap 0 makes the pitch equal to the roll width, so a strip's edge and its neighbour's
        // edge coincide.
        var (mode, phase) = ChooseAxis(result, "横", rule.BaseU, region.Lo, region.Hi, W, 0, basePt.X,
            rule.MinEdgeMm, rule.AutoMinEdge, rule.KeepFullWhenNarrow);
        result.ChosenBaseU = mode;
        // The grid starts at the bottom of the region; StepB is only a drawing step, because
        // strips are not split into rows.
        result.GridOrigin = frame.ToWorld(new Pt(phase, region.VLo));
        result.GridStepA = frame.ToWorld(new Pt(W, 0));
        result.GridStepB = frame.ToWorld(new Pt(0, W));
        result.EdgesH = Ends(phase, region.Lo, region.Hi, W, W);

        double netArea = 0;
        int nStrips = 0;
        // One extra strip on each side, so strips that only partly cover the region are visited.
        int iMin = (int)Math.Floor((region.Lo - phase) / W) - 1;
        int iMax = (int)Math.Ceiling((region.Hi - phase) / W) + 1;
        for (int i = iMin; i <= iMax; i++)
        {
            double left = phase + i * W;
            double right = left + W;
            // 帯の継ぎ目線（最後の帯の右は面の端なので引かない）
            if (right > region.Lo + BoundaryTolerance && right < region.Hi - BoundaryTolerance)
            {
                foreach (var (a, b) in ClipToRegion(
                             frame.ToWorld(new Pt(right, region.VLo)),
                             frame.ToWorld(new Pt(right, region.VHi)), region.Outline, region.Holes))
                    result.Joints.Add(new LayoutLine(a, b, true));
            }
            // Margins act through this clip: a strip outside Lo..Hi is skipped.
            double clipL = Math.Max(left, region.Lo), clipR = Math.Min(left + W, region.Hi);
            if (clipR - clipL <= Eps) continue;
            // The strip rectangle spans the whole region height; its length is worked out from the
            // outline below.
            var rect = frame.Rect(clipL, clipR, region.VLo, region.VHi);
            var poly = Geo.ClipByConvex(surface.Outline, rect);
            if (Geo.PolygonArea(poly) < AreaTolerance) continue;
            // Net area subtracts the holes within the strip, but the strip length below only
            // subtracts holes that cross its full width.
            netArea += NetArea(region, rect);
            // 帯の広がりは外形の外接矩形で取る
            var spread = Box.Of(poly, frame);
            // The whole vertical extent of the outline inside the strip starts as one span, even
            // when the outline has a notch.
            var spans = new List<(double v0, double v1)> { (spread.V0, spread.V1) };
            foreach (var h in region.Holes)
            {
                var hp = Geo.ClipByConvex(h, rect);
                if (Geo.PolygonArea(hp) < AreaTolerance) continue;
                var hb = Box.Of(hp, frame);
                // 除外が帯をまたぐとき縦に切る
                if (hb.U0 > spread.U0 + 0.5 || hb.U1 < spread.U1 - 0.5) continue;
                // A hole whose box spans the strip's width within 0.5 mm splits the span; narrower
                // holes leave the length unchanged.
                spans = Subtract(spans, hb.V0, hb.V1);
            }
            foreach (var (v0, v1) in spans)
            {
                // Spans under 1 mm are dropped, using the area tolerance value as a length.
                double cut = v1 - v0;
                if (cut < AreaTolerance) continue;
                double run = cut + Math.Max(0, m.Allowance);   // 余裕は長さに足す
                // 柄合わせはストリップ（一巻きの帯）を揃えて切るための条件
                if (m.PatternRepeat > 0)
                    run = Math.Ceiling(run / m.PatternRepeat - 1e-9) * m.PatternRepeat;
                // The strip's record holds the span rectangle and the outline clipped to it.
                var cutRing = frame.Rect(spread.U0, spread.U1, v0, v1);
                result.Strips.Add(new LayoutStrip(
                    ++nStrips, spread.U1 - spread.U0, cut, run,
                    cutRing, Geo.ClipByConvex(surface.Outline, cutRing)));
            }
        }
        result.Quantities["Ac"] = Qty.Number(netArea / 1e6, "割付面積");   // mm2 → m2
        result.Quantities["Ns"] = Qty.Number(result.Strips.Count, "ストリップ");
        // 同じ切り長はまとめて数える
        var byLen = result.Strips.GroupBy(s => Math.Round(s.CutLengthMm))
                                 .OrderByDescending(g => g.Key);
        result.Quantities["Ls"] = Qty.Sum(byLen.Select(g =>
            g.Count() == 1 ? Qty.Number(g.Key / 1000)
                           : Qty.Number(g.Key / 1000) * g.Count()))
            .WithComment("ストリップ");
        // Rolls are packed from the length cut, with the allowance and pattern run.
        int nRoll = PackRolls(result.Strips.Select(s => s.CutLengthMm), m.RollLength, result);
        result.Quantities["Nroll"] = Qty.Number(nRoll, "ロール");
        // Only seams between strips are joints, so the horizontal length is zero and the total
        // equals the seam length.
        double lvMeter = result.Joints.Sum(j => j.LengthMm) / 1000;
        result.Quantities["Lv"] = Qty.Number(lvMeter, "継ぎ目");
        result.Quantities["Lh"] = Qty.Number(0, "横目地");
        result.Quantities["Lj"] = result.Quantities["Lv"];
    }

    /// <summary>
    /// ストリップを原反に納める (いちばん長いものから、最初に収まる原反に置き、
    /// 収まらなければ次の原反）。本数を返す。
    /// </summary>
    public static int PackRolls(
        IEnumerable<double> cuts, double rollLength, LayoutResult? result = null)
    {
        if (rollLength <= 0) return 0;          // 原反の寸法が入っていない（数値だけの確認はここを通る）
        var rolls = new List<double>();          // 各原反に残っている長さ
        int sideRolls = 0;                       // 途中の原反には割り込めない一枚もの
        // First fit in decreasing order: each cut goes to the first roll whose remainder holds it,
        // otherwise a new roll is started. Example: roll 10000 with cuts 6000, 5000, 4000, 3000
        // gives rolls of 6000+4000 and 5000+3000, two in all.
        foreach (double cut in cuts.OrderByDescending(c => c))
        {
            // A cut longer than one roll takes whole rolls of its own, and their leftovers are not
            // offered to other cuts. Example: 25000 on 10000 rolls gives 3; the offset keeps 20000
            // at exactly 2.
            if (cut > rollLength + Eps)
            {
                // 途中の原反には割り込めない一枚もの。原反の長さぶんに取る
                // 切り上げの誤差はここでもそろえる
                sideRolls += (int)Math.Ceiling(cut / rollLength - 1e-9);
                result?.Warnings.Add($"ストリップ {cut / 1000:0.###}m がロール 1 本（{rollLength / 1000:0.###}m）より長くなっています");
                continue;
            }
            int i = rolls.FindIndex(r => r >= cut - Eps);
            if (i < 0) rolls.Add(rollLength - cut);
            else rolls[i] -= cut;
        }
        // Shared rolls plus the rolls taken by overlong cuts.
        return rolls.Count + sideRolls;
    }

    /// <summary>目地線だけを引く</summary>
    private static void LayJoints(
        LayoutSurface surface, LayoutMaterialSpec m, LayoutRule rule, LayoutResult result)
    {
        // Joint lines need no transposition; U positions give vertical lines and V positions give
        // horizontal ones.
        var frame = new Frame(rule.AngleDeg, false);
        var region = Region.Of(surface, frame, false, rule);
        if (!region.HasArea)
        {
            result.Warnings.Add("余幅を引くと割り付ける範囲が残りません");
            return;
        }
        // Each axis with a positive pitch is laid independently; each line spans the region bounds
        // and is then trimmed to the outline and holes.
        if (m.JointPitchU > 0)
        {
            var xs = JointLayout.Positions(region.Lo, region.Hi, m.JointPitchU,
                rule.JointModeU, false);
            foreach (double x in xs)
                foreach (var (a, b) in ClipToRegion(
                             frame.ToWorld(new Pt(x, region.VLo)), frame.ToWorld(new Pt(x, region.VHi)),
                             region.Outline, region.Holes))
                    result.Joints.Add(new LayoutLine(a, b, true));
        }
        if (m.JointPitchV > 0)
        {
            var ys = JointLayout.Positions(region.VLo, region.VHi, m.JointPitchV,
                rule.JointModeV, false);
            foreach (double y in ys)
                foreach (var (a, b) in ClipToRegion(
                             frame.ToWorld(new Pt(region.Lo, y)), frame.ToWorld(new Pt(region.Hi, y)),
                             region.Outline, region.Holes))
                    result.Joints.Add(new LayoutLine(a, b, false));
        }
        // With no pitch entered, a warning is added and the length quantities below are still set,
        // to zero.
        if (m.JointPitchU <= 0 && m.JointPitchV <= 0)
            result.Warnings.Add("目地のピッチが入っていません");
        double lv = result.Joints.Where(j => j.Vertical).Sum(j => j.LengthMm) / 1000;
        double lh = result.Joints.Where(j => !j.Vertical).Sum(j => j.LengthMm) / 1000;
        result.Quantities["Lv"] = Qty.Number(lv, "縦目地");
        result.Quantities["Lh"] = Qty.Number(lh, "横目地");
        result.Quantities["Lj"] = result.Quantities["Lv"] + result.Quantities["Lh"];
    }

    // ---------------- 数量 ----------------

    private static void AddCountQuantities(
        LayoutResult result, double coveredMm2, LayoutMaterialSpec m,
        string vName, string hName, double sheetW = 0, double sheetH = 0)
    {
        // Full and cut counts come from the result's pieces as recorded by the panel layout.
        var nf = Qty.Number(result.FullCount, "定尺");
        var nc = Qty.Number(result.CutCount, "切物");
        result.Quantities["Nf"] = nf;
        result.Quantities["Nc"] = nc;
        result.Quantities["N"] = nf + nc;
        // Offcut planning runs only when a sheet size is given; Nr counts full sheets plus the
        // sheets the cut pieces are taken from.
        if (sheetW > 0 && sheetH > 0)
        {
            result.Offcut = OffcutReuse.Plan(result.Pieces, sheetW, sheetH, m.KerfMm);
            result.Quantities["Nr"] = nf + Qty.Number(result.Offcut.SheetCount, "切物を取る板");
        }
        // Covered area is the net area of all placed pieces, holes excluded.
        result.Quantities["Ac"] = Qty.Number(coveredMm2 / 1e6, "割付面積");   // mm2 → m2
        double lvMeter = result.Joints.Where(j => j.Vertical).Sum(j => j.LengthMm) / 1000;
        double lhMeter = result.Joints.Where(j => !j.Vertical).Sum(j => j.LengthMm) / 1000;
        var qv = Qty.Number(lvMeter, vName);
        var qh = Qty.Number(lhMeter, hName);
        result.Quantities["Lv"] = qv;
        result.Quantities["Lh"] = qh;
        result.Quantities["Lj"] = qv + qh;
        // Cases are added only for tiles with a positive count per case.
        if (m.Kind == LayoutKind.Tile && m.PiecesPerCase > 0)
            result.Quantities["Ncase"] = result.Quantities["N"] / Qty.Number(m.PiecesPerCase, "入数");
    }

    // ---------------- 面積・入隅・出隅・見切り ----------------

    private static void AddSurfaceQuantities(
        LayoutSurface surface, LayoutMaterialSpec m, LayoutResult result)
    {
        // Unnamed surfaces are labelled with a generic name in the quantity comments.
        string fallback = string.IsNullOrWhiteSpace(surface.Name) ? "面" : surface.Name;
        // Area is the outline less each hole. The counter n numbers unnamed holes in order, and it
        // is reset before the openings so the same hole gets the same label.
        var area = AreaQty(surface.Outline, fallback);
        int n = 0;
        foreach (var h in surface.Holes)
            area -= AreaQty(h.Outline, NameOf(h.Name, ref n));
        result.Quantities["A"] = area;
        result.Quantities["Lp"] = Qty.Number(Geo.PolygonPerimeter(surface.Outline) / 1000, "周長");

        // 開口回りの見切りは、除外の輪郭のうち面の外周にかからない辺だけ
        n = 0;
        // outsideToo makes OpenRuns return the parts of each hole edge that lie inside the surface
        // and away from its outline. Edges that sit on the outer boundary get no trim.
        var openings = surface.Holes.Select(h => (
            name: NameOf(h.Name, ref n),
            runs: h.Outline.Select((p, i) => OpenRuns(p, h.Outline[(i + 1) % h.Outline.Count], new IReadOnlyList<Pt>[] { surface.Outline }, true)).SelectMany(r => r).ToList()
        )).ToList();
        result.Quantities["Lo"] = Qty.Sum(openings.Select(o => Qty.Number(o.runs.Sum() / 1000, o.name)));

        var holes = surface.Holes.Select(h => h.Outline).ToList();
        // Each edge kind gives a length total and, when a piece length is set, a piece count
        // rounded up per continuous run.
        foreach (var (kind, nameL, nameN, comment, pieceMm) in new[]
        {
            (EdgeKind.OutsideCorner, "Lout", "Nout", "出隅", m.OutsideCornerPieceMm),
            (EdgeKind.InsideCorner, "Lin", "Nin", "入隅", m.InsideCornerPieceMm),
            (EdgeKind.Trim, "Ltrim", "Ntrim", "見切り", m.TrimPieceMm),
        })
        {
            // 折れた辺は別の長さで数える。切り上げは長さごとに
            var runs = EdgeRuns(surface, holes, kind);
            result.Quantities[nameL] = Qty.Sum(runs.Select(
                r => Qty.Number(r.Sum() / 1000)))
                .WithComment(comment);
            // Counting per run means a run broken by a hole is rounded up in each part separately.
            if (pieceMm > 0)
                result.Quantities[nameN] = Pieces(runs.SelectMany(r => r), pieceMm, comment);
        }
        // Opening trim pieces are also rounded up per run, per opening.
        if (m.OpeningTrimPieceMm > 0)
            result.Quantities["No"] = Qty.Sum(openings.Select(o =>
                Pieces(o.runs, m.OpeningTrimPieceMm, o.name)));
    }

    /// <summary>指定した種類の外周の辺ごとに、除外にかからない部分の長さを返す</summary>
    private static List<List<double>> EdgeRuns(
        LayoutSurface surface, IEnumerable<IReadOnlyList<Pt>> holes, EdgeKind kind)
    {
        var edges = surface.Outline;
        var runs = new List<List<double>>();
        // Edge i runs from point i to the next point. Edges past the end of EdgeKinds have no kind
        // and are skipped.
        for (int i = 0; i < edges.Count && i < surface.EdgeKinds.Count; i++)
        {
            if (surface.EdgeKinds[i] != kind) continue;
            // Holes cut the edge into separate runs; parts inside or along a hole are left out.
            runs.Add(OpenRuns(edges[i], edges[(i + 1) % edges.Count], holes));
        }
        return runs;
    }

    /// <summary>
    /// コーナー材（出隅に差すアルミL字・ジョイナー・役物）の寸法ぶん、
    /// 壁の割付領域を内側に縮める。壁の端がそのまま角に来て収まる。
    /// 斜め張りでは縮めずに警告する。
    /// </summary>
    private static LayoutRule WithCornerMargins(
        LayoutSurface surface, LayoutMaterialSpec m, LayoutRule rule, LayoutResult result)
    {
        // Margins are widened only when a trim width is set and some edge is marked as an outside
        // corner.
        double w = m.OutsideCornerWidthMm;
        var pts = surface.Outline;
        if (w <= 0 || !surface.EdgeKinds.Contains(EdgeKind.OutsideCorner))
            return rule;
        // Only multiples of 90° are handled, because the margins are in world axis directions.
        if (Math.Abs(rule.AngleDeg % 90) > Eps)
        {
            result.Warnings.Add("斜め張りなので、出隅コーナー材の幅を引いていません");
            return rule;
        }
        // 出隅の辺が面の外接矩形のどの端にあるかで、引く側を決める
        double minX = pts.Min(p => p.X), maxX = pts.Max(p => p.X);
        double minY = pts.Min(p => p.Y), maxY = pts.Max(p => p.Y);
        bool left = false, right = false, bottom = false, top = false;
        for (int i = 0; i < pts.Count && i < surface.EdgeKinds.Count; i++)
        {
            if (surface.EdgeKinds[i] != EdgeKind.OutsideCorner) continue;
            var a = pts[i]; var b = pts[(i + 1) % pts.Count];
            bool vert = Math.Abs(a.X - b.X) <= 1;
            bool horz = Math.Abs(a.Y - b.Y) <= 1;
            if (vert && Math.Abs(a.X - minX) <= 1) left = true;
            else if (vert && Math.Abs(a.X - maxX) <= 1) right = true;
            else if (horz && Math.Abs(a.Y - minY) <= 1) bottom = true;
            else if (horz && Math.Abs(a.Y - maxY) <= 1) top = true;
            else result.Warnings.Add($"出隅の辺 {i + 1} は面の端にないので、コーナー材の幅を引いていません");
        }
        if (!(left || right || bottom || top)) return rule;
        // The trim width is added to the existing margin on each matched side, once per side
        // however many edges match it.
        var withMargins = rule.Clone();
        if (left) withMargins.MarginLeft += w;
        if (right) withMargins.MarginRight += w;
        if (bottom) withMargins.MarginBottom += w;
        if (top) withMargins.MarginTop += w;
        return withMargins;
    }

    /// <summary>
    /// Runs of 0.5 mm or less are ignored; each other run needs ceil(run / piece). Example: 2450
    /// over 1000 gives 3, and the offset keeps 3000 at exactly 3.
    /// </summary>
    private static Qty Pieces(IEnumerable<double> runs, double pieceMm, string comment) =>
        Qty.Sum(runs.Where(r => r > 0.5).Select(
                r => Qty.Number(Math.Ceiling(r / pieceMm - 1e-9))))
           .WithComment(comment);

    /// <summary>
    /// n is increased only for unnamed holes, so named holes do not use up a number.
    /// </summary>
    private static string NameOf(string name, ref int n) =>
        string.IsNullOrWhiteSpace(name) ? $"除外{++n}" : name;

    private static Qty AreaQty(IReadOnlyList<Pt> polygon, string name)
    {
        // An axis-aligned rectangle is written as width × height in metres, so the working shows;
        // other shapes give a single area value.
        if (IsAxisRect(polygon, out double w, out double h))
            return (Qty.Number(w / 1000) * Qty.Number(h / 1000)).WithComment(name);
        return Qty.Number(Geo.PolygonArea(polygon) / 1e6, name);
    }

    private static bool IsAxisRect(IReadOnlyList<Pt> p, out double w, out double h)
    {
        w = h = 0;
        if (p.Count != 4) return false;
        for (int i = 0; i < 4; i++)
        {
            var a = p[i]; var b = p[(i + 1) % 4];
            // Every edge must be horizontal or vertical within Eps.
            if (Math.Abs(a.X - b.X) > Eps && Math.Abs(a.Y - b.Y) > Eps) return false;
        }
        w = p.Max(q => q.X) - p.Min(q => q.X);
        h = p.Max(q => q.Y) - p.Min(q => q.Y);
        // The area check rejects four points whose order does not trace the box.
        return w > 0 && h > 0 && Math.Abs(Geo.PolygonArea(p) - w * h) < 1e-3;
    }

    // ---------------- 基準位置 ----------------

    /// <summary>
    /// 線分 a–b のうち多角形の外（outsideToo なら内）にかかる部分の長さを、
    /// 続いた区間ごとに返す。
    /// </summary>
    private static List<double> OpenRuns(
        Pt a, Pt b,
        IEnumerable<IReadOnlyList<Pt>> polygons, bool outsideToo = false)
    {
        // Polygons with fewer than three points are ignored.
        var polys = polygons.Where(p => p.Count >= 3).ToList();
        double full = a.DistanceTo(b);
        if (full < 1e-9) return new List<double>();
        if (polys.Count == 0) return new List<double> { full };
        // Cut parameters are the crossings with each polygon edge plus every polygon vertex within
        // tolerance of the segment, projected onto it; each interval between them is then judged
        // at its midpoint.
        var cuts = new List<double> { 0.0, 1.0 };
        foreach (var p in polys)
            for (int i = 0; i < p.Count; i++)
            {
                var hit = Geo.SegmentIntersectionParam(a, b, p[i], p[(i + 1) % p.Count]);
                if (hit is { } t) cuts.Add(t);
                if (Geo.DistanceToSegment(p[i], a, b) <= BoundaryTolerance)
                    cuts.Add(Math.Clamp(Geo.ParameterOnSegment(p[i], a, b), 0, 1));
            }
        cuts.Sort();
        var runs = new List<double>();
        double gap = 0;
        for (int i = 0; i + 1 < cuts.Count; i++)
        {
            double t0 = cuts[i], t1 = cuts[i + 1];
            if (t1 - t0 < 1e-9) continue;
            var mid = a + (b - a) * ((t0 + t1) / 2);
            // A midpoint near a boundary always counts as covered. Otherwise it is covered when
            // inside a polygon, or outside one if outsideToo is set.
            bool inside = polys.Any(p =>
                Geo.DistanceToBoundary(p, mid) <= BoundaryTolerance ||
                Geo.Contains(p, mid) != outsideToo);
            // A covered interval ends the current run; consecutive uncovered intervals add up into
            // one run length.
            if (inside)
            {
                if (gap > 0) runs.Add(gap);
                gap = 0;
            }
            else
                gap += full * (t1 - t0);
        }
        if (gap > 0) runs.Add(gap);
        return runs;
    }

    /// <summary>画面に見せる割り付け方の名前。</summary>
    public static string NameOf(AxisBaseMode mode) => mode switch
    {
        AxisBaseMode.FromStart => "始まりから",
        AxisBaseMode.FromEnd => "終わりから",
        AxisBaseMode.CenterJoint => "目地芯振分け",
        AxisBaseMode.CenterPiece => "板芯振分け",
        _ => "基準点",
    };

    /// <summary>割付開始の位置（local座標）。</summary>
    public static double Phase(AxisBaseMode mode, double lo, double hi, double size, double gap, double basePoint)
        => mode switch
        {
            AxisBaseMode.FromStart => lo,
            AxisBaseMode.FromEnd => hi - size,   // 端部に寄せる（余りは中に入る場合あり）
            AxisBaseMode.CenterJoint => (lo + hi) / 2 - size - gap / 2,
            AxisBaseMode.CenterPiece => (lo + hi) / 2 - size / 2,
            _ => basePoint,
        };

    /// <summary>
    /// 範囲の両端に掛かる板の寸法（始まり側, 終わり側）を返す。
    /// </summary>
    public static (double small, double large) Ends(
        double phase, double lo, double hi, double size, double pitch)
    {
        // small starts at the grid position at or below lo, moved one pitch up if that piece ends
        // at or before lo. Example: phase 0, lo 100, hi 2000, size 600, pitch 610 gives a start
        // piece of 500.
        double small = phase + Math.Floor((lo - phase) / pitch) * pitch;
        if (small + size <= lo + 1e-9) small += pitch;
        double smallPiece = Math.Min(small + size, hi) - Math.Max(small, lo);
        // Same example at the end: floor(2000/610) = 3 puts the last piece at 1830, giving 2000 −
        // 1830 = 170.
        double large = phase + Math.Floor((hi - phase) / pitch) * pitch;
        if (large >= hi - 1e-9) large -= pitch;
        double largePiece = Math.Min(large + size, hi) - Math.Max(large, lo);
        return (smallPiece, largePiece);
    }

    /// <summary>定尺の一枚を収められる位置がいくつあるか。</summary>
    public static int FullCount(
        double phase, double lo, double hi, double size, double pitch)
    {
        // Counts grid starts from the first one at or above lo while the whole piece fits by hi.
        // Same example: starts at 610 and 1220 fit, 1830 does not, so 2.
        double start = phase + Math.Ceiling((lo - phase) / pitch - 1e-9) * pitch;
        int count = 0;
        for (double t = start; t + size <= hi + 1e-9; t += pitch) count++;
        return count;
    }

    /// <summary>
    /// 最小寸法を割る端材にならないように基準を選び直す
    /// （目地芯を先）。
    /// 指定した基準のままの端材が最小寸法を割るときは、振分けの位置を
    /// 試して端を大きくできるときはその位置に変える。避けられない場合は警告だけ出す。
    /// </summary>
    /// <param name="keepFull">面の中に定尺が入る位置が一つでもあるときは、定尺のない
    /// 位置に変えない（狭い面だけが切物になる振り方を選ばない）。</param>
    private static (AxisBaseMode mode, double phase) ChooseAxis(
        LayoutResult result, string axisName, AxisBaseMode mode,
        double lo, double hi, double size, double gap, double basePoint,
        double minEdge, bool auto, bool keepFull = false)
    {
        double pitch = size + gap;
        // CenterJoint puts a joint centre at the middle of the range and CenterPiece a piece
        // centre. Example: 0..2000, size 600, gap 10 gives phase 395 and 700 respectively.
        double phase = Phase(mode, lo, hi, size, gap, basePoint);
        // A minimum of zero or less turns the check off.
        if (minEdge <= 0) return (mode, phase);
        var (small, large) = Ends(phase, lo, hi, size, pitch);
        double currentMin = Math.Min(small, large);
        if (currentMin >= minEdge - Eps) return (mode, phase);
        bool kept = false;                       // 定尺のない位置を使わなかった
        var now = mode;
        // Point mode is never changed. The two centred modes are tried in turn, and a candidate
        // replaces the current choice only when its smaller end is strictly larger.
        if (auto && mode != AxisBaseMode.Point)
        {
            var best = (mode, phase, currentMin);
            int fullNow = FullCount(phase, lo, hi, size, pitch);
            foreach (var candidate in new[] { AxisBaseMode.CenterJoint, AxisBaseMode.CenterPiece })
            {
                double p = Phase(candidate, lo, hi, size, gap, basePoint);
                var (s, l) = Ends(p, lo, hi, size, pitch);
                // With keepFull, a candidate that fits no full piece is skipped when the current
                // phase fits at least one.
                if (keepFull && fullNow > 0 && FullCount(p, lo, hi, size, pitch) == 0)
                {
                    kept = true;                 // 定尺のない位置は面が狭いときだけ使う
                    continue;
                }
                if (Math.Min(s, l) > best.currentMin + Eps) best = (candidate, p, Math.Min(s, l));
            }
            if (best.mode != mode)
                result.Warnings.Add(
                    $"{axisName}の端の切物が {currentMin:0.#}mm になるため、{NameOf(best.mode)}に変えました（端 {best.currentMin:0.#}mm）");
            (mode, phase, currentMin) = best;
        }
        // The warning is given even after a change when the best end is still too small; the note
        // is added only when a candidate was skipped and the mode was kept.
        if (currentMin < minEdge - Eps)
            result.Warnings.Add($"{axisName}の端の切物が {currentMin:0.#}mm で、最小寸法 {minEdge:0.#}mm を割っています" +
                (kept && mode == now ? "（狭い面は定尺を使うため、振分けに変えていません）" : ""));
        return (mode, phase);
    }

    private static void CheckHoles(LayoutSurface surface, LayoutResult result)
    {
        int n = 0;
        // Labels use the same numbering as the quantities, so warnings and quantities name holes
        // alike.
        var names = surface.Holes.Select(h => NameOf(h.Name, ref n)).ToList();
        for (int i = 0; i < surface.Holes.Count; i++)
        {
            var h = surface.Holes[i].Outline;
            if (h.Count < 3)
            {
                result.Warnings.Add($"除外「{names[i]}」が 3 点に満たないため使いません");
                continue;
            }
            // A hole is flagged when any of its vertices is not contained in the outline.
            if (h.Any(p => !Geo.Contains(surface.Outline, p)))
                result.Warnings.Add($"除外「{names[i]}」が面の外に出ています（面積と枚数が合わなくなります）");
            // Each pair is checked once; contact without overlapping area is let through by
            // TouchOnly.
            for (int j = i + 1; j < surface.Holes.Count; j++)
            {
                if (surface.Holes[j].Outline.Count < 3) continue;
                if (Geo.PolygonsOverlap(h, surface.Holes[j].Outline) && !TouchOnly(h, surface.Holes[j].Outline))
                    result.Warnings.Add($"除外「{names[i]}」と「{names[j]}」が重なっています（二重に引かれます）");
            }
        }
    }

    /// <summary>辺が長さのないところで交わるだけで、重なりではないときは黙って通す</summary>
    private static bool TouchOnly(IReadOnlyList<Pt> a, IReadOnlyList<Pt> b) =>
        Geo.PolygonArea(Geo.ClipByConvex(a, b)) < AreaTolerance;

    /// <summary>
    /// 線分を面と穴で切って、面の内側・穴の外にある部分だけを返す。
    /// 目地線などは外周の内側・穴の外に置いて見せるための共通の手順。
    /// </summary>
    public static List<(Pt a, Pt b)> ClipToRegion(
        Pt a, Pt b, IReadOnlyList<Pt> outline, IReadOnlyList<IReadOnlyList<Pt>> holes)
    {
        // Crossings with the outline and every hole split the segment into intervals that are each
        // judged at their midpoint.
        var cuts = new List<double> { 0.0, 1.0 };
        void AddCuts(IReadOnlyList<Pt> poly)
        {
            for (int i = 0; i < poly.Count; i++)
                if (Geo.SegmentIntersectionParam(a, b, poly[i], poly[(i + 1) % poly.Count]) is { } t)
                    cuts.Add(t);
        }
        AddCuts(outline);
        foreach (var h in holes) AddCuts(h);
        cuts.Sort();
        List<(Pt a, Pt b)> pieces = new();
        double? begin = null;
        double end = 0;
        void Flush()
        {
            if (begin is { } from)
                pieces.Add((a + (b - a) * from, a + (b - a) * end));
            begin = null;
        }
        for (int s = 0; s + 1 < cuts.Count; s++)
        {
            double t0 = cuts[s], t1 = cuts[s + 1];
            if (t1 - t0 < 1e-9) continue;
            var mid = a + (b - a) * ((t0 + t1) / 2);
            // An interval is kept only when its midpoint is inside the outline and outside every
            // hole, each by more than the boundary tolerance.
            bool inside = (Geo.Contains(outline, mid) && Geo.DistanceToBoundary(outline, mid) > BoundaryTolerance)
                          && holes.All(h => !Geo.Contains(h, mid) && Geo.DistanceToBoundary(h, mid) > BoundaryTolerance);
            // Adjacent kept intervals merge into one segment; a rejected interval closes the open
            // segment.
            if (inside)
            {
                begin ??= t0;
                end = t1;
            }
            else
                Flush();
        }
        Flush();
        // Near-zero segments left by the merging are dropped.
        return pieces.Where(p => p.a.DistanceTo(p.b) > Eps).ToList();
    }

    private static double NetArea(Region region, List<Pt> rect)
    {
        double a = Geo.PolygonArea(Geo.ClipByConvex(region.Outline, rect));
        foreach (var h in region.Holes)
            a -= Geo.PolygonArea(Geo.ClipByConvex(h, rect));
        // Clamped at zero for the case where the holes cover more of the rectangle than the
        // outline does.
        return Math.Max(0, a);
    }

    private static List<(double v0, double v1)> Subtract(
        List<(double v0, double v1)> spans, double a, double b)
    {
        var result = new List<(double, double)>();
        foreach (var (v0, v1) in spans)
        {
            // Each span loses the part that overlaps [a, b] and keeps what lies on either side.
            // Example: (0, 3000) minus (1000, 1500) gives (0, 1000) and (1500, 3000).
            if (b <= v0 || a >= v1) { result.Add((v0, v1)); continue; }
            if (a > v0) result.Add((v0, a));
            if (b < v1) result.Add((b, v1));
        }
        return result;
    }

    /// <summary>
    /// Remainder is always in 0..m for positive m, even for negative x; for example Mod(−305, 610)
    /// = 305.
    /// </summary>
    private static double Mod(double x, double m) => ((x % m) + m) % m;

    /// <summary>local直交座標 ⇔ 世界座標。frame.xが帯方向。</summary>
    private readonly struct Frame(double angleDeg, bool transposed)
    {
        private readonly bool tb = transposed;
        private readonly double _c = Math.Cos(angleDeg * Math.PI / 180), _s = Math.Sin(angleDeg * Math.PI / 180);
        /// <summary>世界 → local（基準方向を x に向ける）</summary>
        public Pt ToLocal(Pt p)
        {
            // Rotates by minus the angle so that the world direction at the angle becomes local x;
            // a transposed frame then swaps the axes.
            double x = p.X * _c + p.Y * _s;
            double y = -p.X * _s + p.Y * _c;
            return tb ? new Pt(y, x) : new Pt(x, y);
        }
        /// <summary>local → 世界</summary>
        public Pt ToWorld(Pt q)
        {
            // Undoes the swap first and then rotates back, so this is the exact inverse of
            // ToLocal.
            if (tb) q = new Pt(q.Y, q.X);
            return new Pt(q.X * _c - q.Y * _s, q.X * _s + q.Y * _c);
        }
        /// <summary>local 軸平行矩形の四隅を世界座標の多角形に</summary>
        public List<Pt> Rect(double u0, double u1, double v0, double v1) =>
            new() { ToWorld(new Pt(u0, v0)), ToWorld(new Pt(u1, v0)), ToWorld(new Pt(u1, v1)), ToWorld(new Pt(u0, v1)) };
    }
    /// <summary>local の軸平行長方形。</summary>
    private readonly record struct Box(double U0, double U1, double V0, double V1)
    {
        /// <summary>輪郭を含む外接矩形（local座標）。</summary>
        public static Box Of(IEnumerable<Pt> world, Frame f)
        {
            // The box is taken in local coordinates, so it is axis-parallel in the layout frame,
            // not in world.
            var local = world.Select(f.ToLocal).ToList();
            return new Box(local.Min(p => p.X), local.Max(p => p.X), local.Min(p => p.Y), local.Max(p => p.Y));
        }
        /// <summary>一方向に切物を横切る除外を、その切物の端から引いた矩形を返す。
        /// 両方向に横切るか、どちらの端にも接していないときはそのまま返す。</summary>
        public Box Shrink(Box h)
        {
            // Example: piece U 0..600, V 0..300 and hole U 450..700, V −10..310. The hole covers V
            // and touches the right end, so U1 becomes 450.
            bool xChecked = h.V0 <= V0 + 0.5 && h.V1 >= V1 - 0.5; // V方向を覆っている
            bool yChecked = h.U0 <= U0 + 0.5 && h.U1 >= U1 - 0.5; // U方向を覆っている
            if (xChecked && !yChecked)
            {
                if (h.U0 <= U0 + 0.5) return this with { U0 = Math.Max(U0, h.U1) };
                if (h.U1 >= U1 - 0.5) return this with { U1 = Math.Min(U1, h.U0) };
            }
            else if (yChecked && !xChecked)
            {
                if (h.V0 <= V0 + 0.5) return this with { V0 = Math.Max(V0, h.V1) };
                if (h.V1 >= V1 - 0.5) return this with { V1 = Math.Min(V1, h.V0) };
            }
            return this;
        }
    }
    private sealed class Region
    {
        /// <summary>
        /// Outline stays in world coordinates and is not reduced by the margins; only the bounds
        /// below are.
        /// </summary>
        public required IReadOnlyList<Pt> Outline { get; init; }
        public required List<IReadOnlyList<Pt>> Holes { get; init; }
        public double Lo { get; init; }
        public double Hi { get; init; }
        public double VLo { get; init; }
        public double VHi { get; init; }
        /// <summary>
        /// Both extents must be over 1 mm for a layout to run.
        /// </summary>
        public bool HasArea => Hi - Lo > 1 && VHi - VLo > 1;
        public static Region Of(LayoutSurface surface, Frame f, bool transposed, LayoutRule rule)
        {
            var u = surface.Outline.Select(f.ToLocal).ToList();
            // Margins name world sides. Each quarter turn of the angle moves them one local side
            // on; when transposed, local U is world vertical, so U and V swap their sides.
            var sides = new[] { rule.MarginLeft, rule.MarginBottom, rule.MarginRight, rule.MarginTop };
            // k counts quarter turns for right-angle rotations; other angles use k = 0. Example:
            // 90° gives k = 1, so the local left margin is the world bottom and the local bottom
            // is the world right.
            int k = Math.Abs(rule.AngleDeg % 90) > Eps ? 0 : (int)Mod(Math.Round(rule.AngleDeg / 90), 4);
            int t = transposed ? 1 : 0;
            double mL = sides[(k + t) % 4];
            double mR = sides[(k + t + 2) % 4];
            double mB = sides[(k + 1 - t) % 4];
            double mT = sides[(k + 3 - t) % 4];
            return new Region
            {
                Outline = surface.Outline,
                Holes = surface.Holes.Where(h => h.Outline.Count >= 3).Select(h => (IReadOnlyList<Pt>)h.Outline).ToList(),
                Lo = u.Min(p => p.X) + Math.Max(0, mL),
                Hi = u.Max(p => p.X) - Math.Max(0, mR),
                VLo = u.Min(p => p.Y) + Math.Max(0, mB),
                VHi = u.Max(p => p.Y) - Math.Max(0, mT),
            };
        }
    }
}
