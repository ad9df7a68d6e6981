/*
 * Holds everything one layout calculation produces: placed pieces, strips, joint lines, the grid
 * that was used, edge values, warnings and quantity figures keyed by symbol strings. Members with
 * internal setters can be assigned only from within the same assembly. FullCount, CutCount and
 * CutList are recomputed from Pieces on every call, so they reflect any later change to that list.
 * LayoutSymbols supplies the Quantities keys and lists each symbol once with a display label and a
 * unit.
 */
using System.Linq;

namespace LayoutHelper.Layout;

/// <summary>切物 1 組（寸法ごと）の枚数。</summary>
public sealed record CutGroup(double WidthMm, double HeightMm, bool Irregular, int Count);

/// <summary>
/// 割り付けの計算結果。
/// <para>
/// 読む順番：<see cref="Pieces"/> → <see cref="Strips"/> → <see cref="Quantities"/> /
/// <see cref="Q"/> → <see cref="CutList"/> → <see cref="Offcut"/> → <see cref="Warnings"/>。
/// </para>
/// <para>
/// 記号の取り方（内部 mm・m2・mm2）：
/// <list type="bullet">
/// <item><c>Nf</c> 定尺枚数、<c>Nc</c> 切物枚数、<c>N = Nf + Nc</c></item>
/// <item><c>Ns</c> ストリップ本数、<c>Ls</c> ストリップ長の合計（m）</item>
/// <item><c>A</c> 正味の面積（外形から除外を引く）、<c>Ac</c> 割り付けが覆う面積</item>
/// <item><c>Lv</c> 縦目地長、<c>Lh</c> 横目地長、<c>Lj = Lv + Lh</c></item>
/// <item><c>Lp</c> 面の周長、<c>Lo</c> 除外の周り</item>
/// <item><c>Nout</c> / <c>Nin</c> / <c>Ntrim</c> / <c>No</c> 役物の本数を辺ごとに切上げて考えたもの</item>
/// </list>
/// </para>
/// </summary>
public sealed class LayoutResult
{
    public List<LayoutPiece> Pieces { get; } = [];
    public List<LayoutStrip> Strips { get; } = [];

    /// <summary>目地の線分。</summary>
    public List<LayoutLine> Joints { get; } = [];

    public AxisBaseMode ChosenBaseU { get; internal set; }
    public AxisBaseMode ChosenBaseV { get; internal set; }

    /// <summary>数量項目。キーは <see cref="LayoutSymbols"/>。</summary>
    public Dictionary<string, Qty> Quantities { get; } = new(StringComparer.Ordinal);

    /// <summary>端材の計画。</summary>
    public OffcutPlan? Offcut { get; internal set; }

    /// <summary>使った格子の基準点。</summary>
    public Pt? GridOrigin { get; internal set; }

    /// <summary>格子の歩み（面内）。</summary>
    public Pt? GridStepA { get; internal set; }

    /// <summary>
    /// MarkerPoint moves the origin into the outline only when this step and GridStepA are both
    /// set.
    /// </summary>
    public Pt? GridStepB { get; internal set; }

    /// <summary>
    /// 面内にあるように置き直した格子の点。<paramref name="outline"/> は面の外形。
    /// 基準点か歩みが無いときは基準点をそのまま返す。
    /// </summary>
    public Pt? MarkerPoint(IReadOnlyList<Pt> outline)
    {
        // If the origin is null the result is null; if only a step is missing, the raw origin is
        // returned unchecked, even when it lies outside the outline.
        return GridOrigin is { } origin && GridStepA is { } stepA && GridStepB is { } stepB
            ? GridLattice.NodeInside(origin, stepA, stepB, outline)
            : GridOrigin;
    }

    /// <summary>割り付けの注意。</summary>
    public List<string> Warnings { get; } = [];

    public (double H, double V)? EdgesH { get; internal set; }

    public (double H, double V)? EdgesV { get; internal set; }

    public bool EdgesHVary { get; internal set; }

    public bool EdgesVVary { get; internal set; }

    /// <summary>
    /// Every kind other than Full counts as cut, so FullCount plus CutCount always equals
    /// Pieces.Count; both rescan the list on each read.
    /// </summary>
    public int FullCount => Pieces.Count(p => p.Kind == PieceKind.Full);
    /// <summary>
    /// CutList groups these same pieces by width and height rounded to whole mm plus the irregular
    /// flag, so 299.6×600.2 and 300.4×599.8 fall into one 300×600 group; groups sort by rounded
    /// area, largest first, and on equal area regular comes before irregular.
    /// </summary>
    public int CutCount => Pieces.Count(p => p.Kind != PieceKind.Full);

    /// <summary>
    /// An unknown or never-stored symbol reads as Qty.Zero instead of throwing, so callers need no
    /// TryGetValue of their own.
    /// </summary>
    public Qty Q(string symbol) => Quantities.TryGetValue(symbol, out var q) ? q : Qty.Zero;

    /// <summary>切物を寸法（mm に丸める）ごとにまとめる。面積の大きい順。</summary>
    public List<CutGroup> CutList() => Pieces
        .Where(p => p.Kind != PieceKind.Full)
        .GroupBy(p => (W: Math.Round(p.WidthMm), H: Math.Round(p.HeightMm), Irr: p.Kind == PieceKind.Irregular))
        .Select(g => new CutGroup(g.Key.W, g.Key.H, g.Key.Irr, g.Count()))
        .OrderByDescending(g => g.WidthMm * g.HeightMm)
        .ThenBy(g => g.Irregular)
        .ToList();
}

/// <summary>
/// Each symbol is a key in Quantities and also the token used in the expansion-rule expressions in
/// Library, such as Lv+Lo.
/// </summary>
public static class LayoutSymbols
{
    public const string Full = "Nf";
    public const string Cut = "Nc";
    public const string Total = "N";
    public const string Strips = "Ns";
    public const string StripLength = "Ls";
    public const string Area = "A";
    public const string Covered = "Ac";
    public const string JointV = "Lv";
    public const string JointH = "Lh";
    public const string Joint = "Lj";
    public const string Perimeter = "Lp";
    public const string HolePerimeter = "Lo";
    /// <summary>
    /// These three are lengths in metres, whereas OutsideCornerCount and the related symbols below
    /// count pieces.
    /// </summary>
    public const string OutsideCorner = "Lout";
    public const string InsideCorner = "Lin";
    public const string Trim = "Ltrim";
    public const string Rolls = "Nroll";
    public const string Cases = "Ncase";
    public const string Reused = "Nr";

    /// <summary>役物の本数（辺ごとに切上げてから合計する）。</summary>
    public const string OutsideCornerCount = "Nout";
    /// <summary>
    /// Rounding up per edge can exceed rounding the total: edges of 1.2 m and 0.5 m with 1 m pieces
    /// give 2 + 1 = 3 rather than 2.
    /// </summary>
    public const string InsideCornerCount = "Nin";
    public const string TrimCount = "Ntrim";
    public const string HolePerimeterCount = "No";

    /// <summary>明細の項目名・単位。</summary>
    public static readonly (string Symbol, string Name, string Unit)[] All =
    {
        (Full, "定尺枚数", "枚"), (Cut, "切物枚数", "枚"), (Total, "合計枚数 Nf+Nc", "枚"),
        (Reused, "端材を再利用した枚数", "枚"),
        (Area, "正味面積（外形−除外）", "m2"), (Covered, "割付面積（余幅を除く）", "m2"),
        (JointV, "縦目地長", "m"), (JointH, "横目地長", "m"), (Joint, "目地長 Lv+Lh", "m"),
        (Perimeter, "面の周長", "m"), (HolePerimeter, "除外の周り", "m"),
        (OutsideCorner, "出隅の長さ", "m"), (InsideCorner, "入隅の長さ", "m"), (Trim, "見切りの長さ", "m"),
        (OutsideCornerCount, "出隅の役物の数（辺ごとに切上げ）", "枚"),
        (InsideCornerCount, "入隅の役物の数（辺ごとに切上げ）", "枚"),
        (TrimCount, "見切りの本数（辺ごとに切上げ）", "本"),
        (HolePerimeterCount, "開口廻りの役物の本数（辺ごとに切上げ）", "本"),
        (Strips, "ストリップ本数", "本"), (StripLength, "ストリップ長の合計", "m"),
        (Rolls, "ロール本数", "本"), (Cases, "ケース数 N/入数", "ケース"),
    };
}
