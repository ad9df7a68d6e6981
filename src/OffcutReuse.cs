/*
 * Packs cut pieces onto stock sheets first-fit over free rectangles, largest first, and can share
 * that packing between several items of the same material. Plan tries each open sheet's free list
 * in creation order and opens a new sheet only when nothing fits, while Place splits the used
 * rectangle into remainders. ShareAcross groups items by material, sheet size and kerf, runs one
 * Plan over all their pieces, then gives each item back only the sheets its pieces opened.
 */
namespace LayoutHelper.Layout;

/// <summary>取った板の使い回し（言語非依存）。
///
/// 考え方：板に一度配置したら、その板には穴（取った部分）が開き、
/// **余った部分が自由矩形として残る**。
/// 次に取る板は、まずその余りから自由矩形を見つけて置く。
/// 置けなかったものだけ新しい板を定尺から取る。これで
/// 使う板の数を減らせる（自由矩形の FFD を、面を超えて一括で行う）。
///
/// 部材どうしは刃代ぶんだけ離して置く。</summary>
public static class OffcutReuse
{
    /// <summary>置く物＝取る板（<see cref="PieceKind.Cut"/>）と
    /// 取る板から出る残り（<see cref="PieceKind.Irregular"/>）。</summary>
    public static OffcutPlan Plan(
        IEnumerable<LayoutPiece> cuts, double sheetW, double sheetH, double kerf) =>
        Plan(cuts.Select(p => (p, 0, "")), sheetW, sheetH, kerf);

    /// <summary>どの製作物から置いたかつき（板のまたぎ）。1枚の板に
    /// 複数の製作物の部材が並び得る。</summary>
    public static OffcutPlan Plan(
        IEnumerable<(LayoutPiece Piece, int Owner, string Source)> cuts,
        double sheetW, double sheetH, double kerf)
    {
        // A negative kerf is treated as zero, so remainder offsets in Place never reach back into
        // a placed piece.
        kerf = Math.Max(0, kerf);
        var sheets = new List<(OffcutSheet S, List<(double X, double Y, double W, double H)> Free)>();

        // 大きい物から置く（自由矩形から穴を開ける方式は、先に大きい物を
        // 置いた方が残りの矩形が再利用しやすい）。
        foreach (var (piece, owner, source) in cuts.Where(c => c.Piece.Kind != PieceKind.Full)
                     .OrderByDescending(c => Math.Round(c.Piece.WidthMm) * Math.Round(c.Piece.HeightMm))
                     .ThenByDescending(c => Math.Round(c.Piece.HeightMm))
                     .ThenByDescending(c => Math.Round(c.Piece.WidthMm)))
        {
            // Rounded to whole mm, like the sort keys. Full pieces were filtered out above.
            double w = Math.Round(piece.WidthMm), h = Math.Round(piece.HeightMm);
            bool irregular = piece.Kind == PieceKind.Irregular;
            bool placed = false;
            foreach (var (S, Free) in sheets)
            {
                // The first fit wins, with 0.5 mm slack and no rotation: a 600×400 piece fits a
                // 599.6×400 rectangle but never a 400×600 one.
                int i = Free.FindIndex(r => w <= r.W + 0.5 && h <= r.H + 0.5);
                if (i < 0) continue;
                Place(S, Free, i, w, h, irregular, kerf, owner, source);
                placed = true;
                break;
            }
            if (placed) continue;
            // 新しい板：板の全域を自由矩形にして置く
            var (S0, Free0) = (new OffcutSheet([], owner), new List<(double, double, double, double)>
            {
                (0, 0, sheetW, sheetH),
            });
            sheets.Add((S0, Free0));
            // A piece larger than the sheet is clamped to the sheet size, so it still takes a
            // whole new sheet; the sheet's Owner is the owner of the piece that opened it.
            Place(S0, Free0, 0, Math.Min(w, sheetW), Math.Min(h, sheetH),
                irregular, kerf, owner, source);
        }
        return new OffcutPlan(sheetW, sheetH, kerf,
            [.. sheets.Select(s => s.S)]);
    }

    private static void Place(OffcutSheet sheet,
        List<(double X, double Y, double W, double H)> free, int at,
        double w, double h, bool irregular, double kerf, int owner, string source)
    {
        // The piece goes at the rectangle's corner (rx, ry), and the rectangle is replaced by up
        // to two remainders. With kerf 3, free (0,0,2000,1000) and a 600×400 piece give a right
        // strip (603,0,1397,400) at the old index and a bottom strip (0,403,2000,597) after it.
        var (rx, ry, rw, rh) = free[at];
        free.RemoveAt(at);
        sheet.Pieces.Add(new OffcutPlacement(rx, ry, w, h, irregular, owner, source));
        // 置いた物の右と下に残った矩形（刃代ぶん離して取る）
        double rightW = rw - w - kerf, bottomH = rh - h - kerf;
        // Strips of 0.5 mm or less are dropped; the right strip is only as tall as the piece,
        // while the bottom strip spans the full width.
        if (rightW > .5) free.Insert(at, (rx + w + kerf, ry, rightW, h));
        if (bottomH > .5) free.Insert(Math.Min(at + (rightW > .5 ? 1 : 0), free.Count),
            (rx, ry + h + kerf, rw, bottomH));
    }

    /// <summary>製作物ごとに置いた板を、材料（と定尺・刃代）ごとに集めて
    /// **1回で置き直す**（図をまたぐ板の見直し）。
    /// 各製作物には自分が最初に使った板だけを戻し、板の数を数え直す。</summary>
    public static List<OffcutGroup> ShareAcross(IReadOnlyList<Item> items)
    {
        List<OffcutGroup> result = [];
        // 材料ごと（定尺の寸法もいっしょに）で見直す
        foreach (var bySheet in items.Select((item, index) => (item, index))
                     .Where(x => x.item.Layout.Offcut is not null)
                     .GroupBy(x => (x.item.LayoutMaterialId,
                         x.item.Layout.Offcut!.SheetWidthMm,
                         x.item.Layout.Offcut.SheetHeightMm,
                         x.item.Layout.Offcut.KerfMm)))
        {
            // Positions in items become each piece's Owner, so every sheet can be matched back to
            // the item whose piece opened it.
            var members = bySheet.ToList();
            var first = members[0].item;
            var w = first.Layout.Offcut!;
            var plan = Plan(members.SelectMany(m =>
                m.item.Layout.Pieces.Select(p => (p, m.index, m.item.Place))),
                w.SheetWidthMm, w.SheetHeightMm, w.KerfMm);
            foreach (var (item, index) in members)
            {
                // A sheet opened by another item stays with that item even if it holds this item's
                // pieces, so each sheet is counted for exactly one item in the group.
                var sheets = plan.Sheets.Where(s => s.Owner == index).ToList();
                // この製作物が取った板だけを持たせ、板の数を数え直す
                item.Layout.Offcut = plan with { Sheets = sheets };
                // Nr is rebuilt as Nf plus the number of sheets this item owns.
                item.Layout.Quantities["Nr"] =
                    item.Layout.Quantities["Nf"] + Qty.Number(
                        sheets.Count, "切物を取る板（面をまたぐ）");
            }
            if (plan.SheetCount > 0) result.Add(new OffcutGroup(members[0].item.MaterialName, plan));
        }
        return result;
    }

    /// <summary>見直し前の製作物（図をまたぐ板の集計用）。</summary>
    public sealed record Item(
        Guid LayoutMaterialId,
        string MaterialName,
        string Place,
        LayoutResult Layout);
}
