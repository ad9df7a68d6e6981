/*
 * Backs the master editing screens. MasterEdit finds where a material or layout material is
 * referenced and turns that into a refusal message for deletion. It also adds, clones and reorders
 * entries, keeping material codes unused and layout material names distinct, and expands a layout
 * material over a sample wall for preview. MasterNames holds the display strings shared by the
 * screen and the CSV and converts between them and enum values or booleans by array position.
 */
namespace LayoutHelper.Layout;

/// <summary>
/// マスタ画面の動き。
/// 削除は、使われていると穴が空くものだけ止める。
/// </summary>
public static class MasterEdit
{
    // -------------------------------------------------------------------
    // 使われ方（consumer）
    // -------------------------------------------------------------------

    /// <summary>この材料を展開ルールで使っている割付材。</summary>
    public static List<string> MaterialUses(LayoutMasters masters, Guid materialId) =>
        masters.LayoutMaterials
            .Where(l => l.Rules.Any(r => r.MaterialId == materialId))
            .Select(l => l.Name)
            .ToList();

    /// <summary>この割付材を使っている層（ここからは直せない＝止める）。</summary>
    public static List<string> LayoutMaterialUses(LayoutProject project, Guid layoutMaterialId)
    {
        // One entry per matching layer, naming the surface path and a one-based layer number.
        var result = new List<string>();
        foreach (var surface in project.Surfaces)
            for (var i = 0; i < surface.Layers.Count; i++)
                if (surface.Layers[i].LayoutMaterialId == layoutMaterialId)
                    result.Add($"{project.SurfacePath(surface)} 層{i + 1}");
        return result;
    }

    public static string? MaterialDeleteBlocked(LayoutMasters masters, Material material)
    {
        var uses = MaterialUses(masters, material.Id);
        // Null means deletion may go ahead; a rule counts as a use whether or not it is enabled.
        return uses.Count == 0 ? null
            : $"「{material.Display}」は割付材 {string.Join("・", uses)} の展開ルールで使っています。先にそちらから外してください。";
    }

    public static string? LayoutMaterialDeleteBlocked(LayoutProject project, LayoutMaterial material)
    {
        var uses = LayoutMaterialUses(project, material.Id);
        if (uses.Count == 0) return null;
        // Only five uses are named; with 7 the text lists five and ends in " ほか 2".
        var head = string.Join("・", uses.Take(5)) + (uses.Count > 5 ? $" ほか {uses.Count - 5}" : "");
        return $"「{material.Name}」は {head} で使っています。先に層の割付材を替えてください。";
    }

    // -------------------------------------------------------------------
    // 材料
    // -------------------------------------------------------------------

    public static Material AddMaterial(LayoutMasters masters, Material? after)
    {
        // Copying trade, category, unit and rounding from the row it follows keeps the new
        // material in that group; with no row it gets empty trade and category, unit m2 and no
        // rounding.
        var material = new Material
        {
            Trade = after?.Trade ?? "",
            Category = after?.Category ?? "",
            Name = "新しい材料",
            UnitName = after?.UnitName ?? "m2",
            RoundUnit = after?.RoundUnit ?? 0,
            RoundMode = after?.RoundMode ?? RoundMode.None,
        };
        // The new material is not yet in the list, so NextCode cannot hand it a number it already
        // holds.
        material.Code = NextCode(masters);
        Insert(masters.Materials, material, after);
        return material;
    }

    public static Material CloneMaterial(LayoutMasters masters, Material source)
    {
        // Clone clears the code and issues a new Id, so a fresh code is assigned here.
        var material = source.Clone(source.Name + " のコピー");
        material.Code = NextCode(masters);
        Insert(masters.Materials, material, source);
        return material;
    }

    public static LayoutMaterial AddLayoutMaterial(LayoutMasters masters, LayoutMaterial? after, string name = "新しい割付材")
    {
        // Equal names are avoided: a second "新しい割付材" becomes "新しい割付材 2".
        var material = new LayoutMaterial { Name = UniqueName(masters, name) };
        Insert(masters.LayoutMaterials, material, after);
        // Order is rewritten from list position after every insert or move, so the two never
        // disagree.
        Renumber(masters);
        return material;
    }

    public static LayoutMaterial CloneLayoutMaterial(LayoutMasters masters, LayoutMaterial source)
    {
        // The 0 order is replaced by Renumber below.
        var material = source.Clone(UniqueName(masters, source.Name + " のコピー"), 0);
        Insert(masters.LayoutMaterials, material, source);
        Renumber(masters);
        return material;
    }

    public static bool MoveLayoutMaterial(LayoutMasters masters, LayoutMaterial material, int delta)
    {
        var list = masters.LayoutMaterials;
        var index = list.IndexOf(material);
        var target = index + delta;
        // delta may exceed one: index 4 with delta -2 removes the item and reinserts it at index
        // 2.
        if (index < 0 || target < 0 || target >= list.Count) return false;
        list.RemoveAt(index);
        list.Insert(target, material);
        Renumber(masters);
        return true;
    }

    public static bool MoveMaterial(LayoutMasters masters, Material material, int delta)
    {
        var list = masters.Materials;
        var index = list.IndexOf(material);
        var target = index + delta;
        if (index < 0 || target < 0 || target >= list.Count) return false;
        // 「動かない並べ替えボタン」を作らない：画面の並び（工種→分類）の中だけで動く
        var neighbor = list[target];
        if (neighbor.Trade != material.Trade || neighbor.Category != material.Category) return false;
        (list[index], list[target]) = (list[target], list[index]);
        return true;
    }

    /// <summary>まだ使われていない一番小さい 4 桁の番号。</summary>
    public static string NextCode(LayoutMasters masters)
    {
        // Scans upward from 0001: with 0001, 0002 and 0004 taken the result is 0003.
        var next = 1;
        while (masters.Materials.Any(m => m.Code == $"{next:D4}")) next++;
        return $"{next:D4}";
    }

    // -------------------------------------------------------------------
    // 部品
    // -------------------------------------------------------------------

    private static string UniqueName(LayoutMasters masters, string name)
    {
        // The name is returned unchanged when free; otherwise suffixes from 2 upward are tried
        // until one is unused.
        if (masters.LayoutMaterials.All(m => m.Name != name)) return name;
        var n = 2;
        while (masters.LayoutMaterials.Any(m => m.Name == $"{name} {n}")) n++;
        return $"{name} {n}";
    }

    private static void Insert<T>(List<T> list, T item, T? after) where T : class
    {
        // A null or unknown anchor appends at the end; otherwise the item goes right after the
        // anchor.
        var index = after is null ? -1 : list.IndexOf(after);
        if (index < 0) list.Add(item);
        else list.Insert(index + 1, item);
    }

    private static void Renumber(LayoutMasters masters)
    {
        for (var i = 0; i < masters.LayoutMaterials.Count; i++)
            masters.LayoutMaterials[i].Order = i;
    }

    // -------------------------------------------------------------------
    // 見本：見本の面をその場で載せて展開する
    // -------------------------------------------------------------------

    /// <summary>面が指定されないときの見本（見てもらうため。面ファイルには保存しない）。</summary>
    public static LayoutSurface SampleSurface() =>
        new()
        {
            Name = "見本の壁 3,000×2,400",
            Outline = [new Pt(0, 0), new Pt(3000, 0), new Pt(3000, 2400), new Pt(0, 2400)],
        };

    /// <summary>
    /// The layout material is wrapped in a new layer holding only its Id; without a surface the
    /// 3000 by 2400 sample is expanded.
    /// </summary>
    public static LayerExpansion Preview(LayoutMasters masters, LayoutMaterial material,
        LayoutSurface? surface = null) =>
        LayoutExpansion.Expand(surface ?? SampleSurface(), new LayoutLayer { LayoutMaterialId = material.Id }, masters);
}

public static class MasterNames
{
    // 画面と CSV で同じ言い方を使う
    public static readonly string[] Rounds = ["丸めない", "切上げ", "切捨て", "四捨五入"];
    /// <summary>
    /// Position, not text, ties each name to an enum value through the casts below, so reordering
    /// an array changes how stored values read.
    /// </summary>
    public static readonly string[] Kinds = ["パネル・ボード", "タイル", "ロール", "長尺シート", "目地のみ"];
    public static readonly string[] Parts = ["床", "壁", "天井", "その他", "梁型"];
    public static readonly string[] Edges = ["なし", "出隅", "入隅", "見切り"];
    public static readonly string[] BasesU = ["左から", "右から", "目地芯振分け", "板芯振分け", "基準点"];
    public static readonly string[] BasesV = ["下から", "上から", "目地芯振分け", "板芯振分け", "基準点"];
    public static readonly string[] JointModesU = ["左から", "右から", "均等", "中央振分け"];
    public static readonly string[] JointModesV = ["下から", "上から", "均等", "中央振分け"];
    public static readonly string[] Patterns = ["芋目地", "馬目地（段ごと）", "馬目地（列ごと）"];

    /// <summary>配列と列ずらしの 2 項目を、画面の 1 項目の名前にする。</summary>
    public static string PatternOf(LayoutRule rule) =>
        rule.Pattern == StaggerPattern.Stack ? Patterns[0]
            : rule.StaggerColumns ? Patterns[2] : Patterns[1];

    public static void SetPattern(LayoutRule rule, string name)
    {
        // An unknown name gives index 0 and so Stack; index 1 sets Running without column
        // staggering, index 2 sets Running with StaggerColumns.
        var i = Index(Patterns, name);
        rule.Pattern = i == 0 ? StaggerPattern.Stack : StaggerPattern.Running;
        rule.StaggerColumns = i == 2;
    }

    /// <summary>
    /// Out-of-range values show as the first name instead of throwing.
    /// </summary>
    public static string Of(RoundMode value) => Name(Rounds, (int)value);
    public static string Of(LayoutKind value) => Name(Kinds, (int)value);
    public static string Of(SurfacePart value) => Name(Parts, (int)value);
    public static string Of(EdgeKind value) => Name(Edges, (int)value);

    /// <summary>
    /// Unknown or blank text reads as enum value 0, because Index falls back to 0.
    /// </summary>
    public static RoundMode Round(string name) => (RoundMode)Index(Rounds, name);
    public static LayoutKind Kind(string name) => (LayoutKind)Index(Kinds, name);
    public static SurfacePart Part(string name) => (SurfacePart)Index(Parts, name);
    public static EdgeKind Edge(string name) => (EdgeKind)Index(Edges, name);

    public static string Name(string[] names, int index) =>
        index >= 0 && index < names.Length ? names[index] : names[0];

    public static int Index(string[] names, string name)
    {
        // The name is trimmed, then compared exactly.
        var index = Array.IndexOf(names, (name ?? "").Trim());
        return index >= 0 ? index : 0;
    }

    public static string Of(bool value) => value ? "はい" : "いいえ";

    public static bool Bool(string text, bool fallback)
    {
        var t = (text ?? "").Trim();
        if (t.Length == 0) return fallback;
        // Blank text keeps fallback; only these spellings and any casing of "true" read as true,
        // and every other text reads as false.
        return t is "はい" or "1" or "○" or "有" or "あり" || t.Equals("true", StringComparison.OrdinalIgnoreCase);
    }
}
