/*
 * Reorders the material list by whole trade or category groups. The order of trades and categories
 * is not stored but derived on each call from where each value first appears in Materials,
 * compared ordinally. Move cuts a group's materials out of the list and reinserts them beside the
 * neighbouring group. CanMove tells the screen beforehand whether such a neighbour exists.
 */
namespace LayoutHelper.Layout;

/// <summary>
/// 材料マスタの工種・分類の並び。
/// 材料は工種・分類のまとまりごとに並べ替える。
/// </summary>
public static class MaterialOrder
{
    /// <summary>工種（出てくる順）。</summary>
    public static List<string> Trades(LayoutMasters masters)
    {
        var list = new List<string>();
        foreach (var material in masters.Materials)
            if (!list.Contains(material.Trade, StringComparer.Ordinal)) list.Add(material.Trade);
        return list;
    }

    /// <summary>工種ひとつの分類（出てくる順）。</summary>
    public static List<string> Categories(LayoutMasters masters, string trade)
    {
        var list = new List<string>();
        foreach (var material in masters.Materials)
            if (string.Equals(material.Trade, trade, StringComparison.Ordinal)
                && !list.Contains(material.Category, StringComparer.Ordinal)) list.Add(material.Category);
        return list;
    }

    public static int TradeIndex(LayoutMasters masters, string trade) =>
        Trades(masters).FindIndex(t => string.Equals(t, trade, StringComparison.Ordinal));

    /// <summary>
    /// An empty trade searches categories across all trades.
    /// </summary>
    public static int CategoryIndex(LayoutMasters masters, string trade, string category) =>
        (trade.Length == 0 ? AllCategories(masters) : Categories(masters, trade))
        .FindIndex(c => string.Equals(c, category, StringComparison.Ordinal));

    private static List<string> AllCategories(LayoutMasters masters)
    {
        var list = new List<string>();
        foreach (var material in masters.Materials)
            if (!list.Contains(material.Category, StringComparer.Ordinal)) list.Add(material.Category);
        return list;
    }

    /// <summary>
    /// 分類（delta は −1/＋1）または工種（category を null）をひとつ上下させられるか。
    /// 「動かない並べ替えボタン」を作らない：隣が無いときは「はい」にしない。
    /// </summary>
    public static bool CanMove(LayoutMasters masters, string trade, string? category, int delta)
    {
        if (delta == 0) return false;
        // A null category moves a trade among trades; otherwise a category moves among its own
        // trade's categories. The result is false when the name is absent or the neighbour would
        // fall outside the list.
        var categories = category is null ? Trades(masters) : Categories(masters, trade);
        var index = categories.FindIndex(x => string.Equals(x, category ?? trade, StringComparison.Ordinal));
        var neighbor = index + delta;
        return index >= 0 && neighbor >= 0 && neighbor < categories.Count;
    }

    public static bool Move(LayoutMasters masters, string trade, string? category, int delta)
    {
        if (!CanMove(masters, trade, category, delta)) return false;
        var categories = category is null ? Trades(masters) : Categories(masters, trade);
        var self = category ?? trade;
        var index = categories.FindIndex(x => string.Equals(x, self, StringComparison.Ordinal));
        var other = categories[index + delta];
        var list = masters.Materials;
        // The block also gathers members scattered elsewhere, so the group ends up contiguous.
        var block = list.Where(m => Belongs(m, trade, category, self)).ToList();
        if (block.Count == 0) return false;
        foreach (var material in block) list.Remove(material);
        // 上へは相手のまとまりの先頭の前、下へは相手のまとまりの末尾の後ろに入れる
        int at;
        if (delta < 0)
        {
            // Example: trades A, B, C with C moving up; C's materials go in before B's first,
            // giving A, C, B.
            at = list.FindIndex(m => Belongs(m, trade, category, other));
        }
        else
        {
            var last = list.FindLastIndex(m => Belongs(m, trade, category, other));
            at = last < 0 ? -1 : last + 1;
        }
        // If the other group is not found, the block goes to the end.
        if (at < 0) at = list.Count;
        list.InsertRange(at, block);
        return true;
    }

    private static bool Belongs(Material material, string trade, string? category, string name)
    {
        if (category is not null)
            return string.Equals(material.Trade, trade, StringComparison.Ordinal)
                   && string.Equals(material.Category, name, StringComparison.Ordinal);
        return string.Equals(material.Trade, name, StringComparison.Ordinal);
    }
}
