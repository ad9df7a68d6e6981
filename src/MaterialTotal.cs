/*
 * Summarises detail lines into per-material totals grouped by trade, and finds which pages carry
 * measurements. ByTrade merges lines that share a material id. It takes fields from the master
 * material when one exists and from the group's first line otherwise, orders the totals by master
 * position, then buckets them by trade. MeasuredPages walks every surface, hole and dimension
 * sketch of a project and keeps the page numbers of non-empty sketches on one drawing.
 */
namespace LayoutHelper.Layout;

/// <summary>1 品目の集約行。</summary>
public sealed record MaterialTotalLine(
    Guid MaterialId, string Trade, string Category, string Name, string Spec,
    string Unit, double Quantity, double RoundedQuantity, decimal Price, string Memo, int LineCount)
{
    /// <summary>金額 = 繰上げ後数量 × 単価。</summary>
    public decimal Amount => (decimal)RoundedQuantity * Price;
}

/// <summary>工種ごとの集約 (工種「（工種なし）」= 工種が空の品目)。</summary>
public sealed record TradeTotal(string Trade, List<MaterialTotalLine> Lines)
{
    public decimal Amount => Lines.Sum(l => l.Amount);
}

public static class MaterialTotals
{
    /// <summary>品目ごとに集約し、工種ごとにまとめる（品目はマスタの並び順、
    /// マスタにない品目は末尾。工種は最初に現れた順）。</summary>
    public static List<TradeTotal> ByTrade(LayoutMasters masters, IEnumerable<LayoutDetailLine> lines)
    {
        // Master position per material id; materials absent from the masters sort after all others
        // via int.MaxValue, and duplicate ids would make ToDictionary throw.
        var order = masters.Materials
            .Select((m, i) => (m.Id, i)).ToDictionary(x => x.Id, x => x.i);
        var all = lines.GroupBy(l => l.MaterialId)
            .Select(g =>
            {
                var src = g.First();
                var m = masters.Material(g.Key);
                // Rounding the double sum to 6 places drops binary noise; for example, 0.1 + 0.2
                // sums to 0.30000000000000004 and becomes 0.3.
                var q = Math.Round(g.Sum(l => l.Quantity), 6);
                return new MaterialTotalLine(g.Key,
                    m?.Trade ?? src.Trade, m?.Category ?? src.Category, m?.Name ?? src.Name,
                    m?.Spec ?? "", m?.UnitName ?? src.UnitName,
                    q, Math.Round(m?.ApplyRounding(q) ?? q, 6),
                    m?.Price ?? 0m, m?.Memo ?? "", g.Count());
            })
            .OrderBy(l => order.TryGetValue(l.MaterialId, out var i) ? i : int.MaxValue)
            .ToList();
        var trades = new List<TradeTotal>();
        foreach (var l in all)
        {
            var trade = string.IsNullOrWhiteSpace(l.Trade) ? NoTrade : l.Trade;
            // The linear search keeps trades in order of first appearance in the sorted list, so
            // each trade follows the master position of its earliest material.
            var bucket = trades.FirstOrDefault(t => t.Trade == trade);
            if (bucket is null) trades.Add(bucket = new TradeTotal(trade, []));
            bucket.Lines.Add(l);
        }
        return trades;
    }

    public const string NoTrade = "（工種なし）";
}

/// <summary>実測が載っているページ番号の集合。線(寸法線)・開口の実測も対象。</summary>
public static class MeasuredPages
{
    public static IEnumerable<Sketch> AllSketches(LayoutProject project)
    {
        foreach (var surface in project.Surfaces)
        {
            yield return surface.Sketch;
            foreach (var hole in surface.Holes) yield return hole.Sketch;
        }
        foreach (var dim in project.Dimensions) yield return dim.Sketch;
    }

    public static HashSet<int> Of(LayoutProject project, Guid drawingId)
        => AllSketches(project)
            .Where(s => !s.IsEmpty && s.DrawingId == drawingId)
            .Select(s => s.PageNumber)
            .ToHashSet();
}
