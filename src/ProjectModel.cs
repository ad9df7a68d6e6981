/*
 * Plain data for a project's header, its settings, and its building and storey hierarchy. Storeys
 * refer to their building only through BuildingId, and the Order fields decide the sort order that
 * LayoutProject applies.
 */
namespace LayoutHelper.Layout;

/// <summary>案件情報。表紙と、図面の宛先に出す。</summary>
public sealed class ProjectInfo
{
    public string Name { get; set; } = "";
    public string Site { get; set; } = "";
    public string Author { get; set; } = "";
    public string Date { get; set; } = "";
    public string Memo { get; set; } = "";
}

/// <summary>設定。</summary>
public sealed class ProjectSettings
{
    /// <summary>
    /// New settings start at the tolerance constant defined in LayoutEngine.
    /// </summary>
    public double FullToleranceMm { get; set; } = LayoutEngine.DefaultFullToleranceMm;

    /// <summary>材料が同じなら、面をまたいでオフカットをつなぐ。</summary>
    public bool ReuseOffcutsAcrossSurfaces { get; set; }
}

/// <summary>棟。面－階層の最上段。複数棟を切り替えて見る。</summary>
public sealed class BuildingBlock
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = "本棟";
    public int Order { get; set; }
}

/// <summary>階。棟に属する。</summary>
public sealed class Storey
{
    public Guid Id { get; set; } = Guid.NewGuid();
    /// <summary>
    /// This must match a BuildingBlock.Id for the building name to appear in labels; otherwise the
    /// storey sorts last.
    /// </summary>
    public Guid BuildingId { get; set; }
    public string Name { get; set; } = "";
    public int Order { get; set; }
}
