namespace LayoutHelper.Layout;

/// <summary>Místo (plocha) a počet kusů, které na něm jsou.</summary>
public sealed record CutPlace(string? Surface, int Count);

/// <summary>Řádek součtu: jeden rozměr s jeho místy a sečteným počtem.</summary>
public sealed record CutTotalRow(double WidthMm, double HeightMm, bool Irregular, int Count, List<CutPlace> Places);

public sealed record CutMaterialBlock(string Material, List<CutTotalRow> Rows)
{
    /// <summary>
    /// Total pieces across all rows. An empty row list gives 0.
    /// </summary>
    public int Count => Rows.Sum(r => r.Count);
}

/// <summary>Požadavek na materiál z jedné plochy (podlaží, plocha, číslo vrstvy, materiál)
/// s případným plánem odřezků.</summary>
public sealed record CutSurfaceBlock(
    string? Storey, string Surface, int LayerNumber, string Material,
    List<CutGroup> Rows, OffcutPlan? Plan = null)
{
    /// <summary>
    /// Sums the group counts. An empty Rows gives 0.
    /// </summary>
    public int Count => Rows.Sum(r => r.Count);
}
