/*
 * Stores a surface and its holes as kept in the project, apart from the LayoutSurface that the
 * layout calculation consumes. ToSurface copies the name, outline, holes and edge marks into new
 * lists, so changes to those lists never reach the stored item. EdgeKinds holds one mark per
 * outline edge, and SyncEdges restores that pairing after the outline changes.
 */
namespace LayoutHelper.Layout;

/// <summary>面。壁にも天井にも後付けの部品にも使う。</summary>
public sealed class LayoutSurfaceItem
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid StoreyId { get; set; }
    public int Order { get; set; }

    public SurfacePart Part { get; set; } = SurfacePart.Wall;
    public string Name { get; set; } = "";
    public string Category { get; set; } = "";

    /// <summary>
    /// The sketch ties the item to its page for UsageOf and RemoveDrawing; the outline used for
    /// layout is kept separately in Outline.
    /// </summary>
    public Sketch Sketch { get; set; } = new();
    public List<Pt> Outline { get; set; } = [];
    public List<LayoutHoleItem> Holes { get; set; } = [];
    public List<EdgeKind> EdgeKinds { get; set; } = [];

    public List<LayoutLayer> Layers { get; set; } = [];

    public ElevationSource? Elevation { get; set; }
    public BeamFaceSource? Beam { get; set; }

    public string Memo { get; set; } = "";

    /// <summary>割り出し用の面を組み立てる。</summary>
    public LayoutSurface ToSurface() => new LayoutSurface
    {
        Name = Name,
        Outline = Outline.ToList(),
        Holes = Holes.Select(h => new LayoutHole { Name = h.Name, Outline = h.Outline.ToList() }).ToList(),
        EdgeKinds = EdgeKinds.ToList(),
    };

    /// <summary>輪を描き直したあとの辺の印を、輪に合わせて足したり落としたりする。</summary>
    public void SyncEdges()
    {
        // Missing marks are padded with None, then extra marks are trimmed from the end. For
        // example, 4 marks on a 6-point outline gain two None, while a 3-point outline keeps the
        // first 3. Marks stay by index, so inserting a point mid-outline shifts the later marks
        // onto different edges.
        while (EdgeKinds.Count < Outline.Count)
            EdgeKinds.Add(EdgeKind.None);
        if (EdgeKinds.Count > Outline.Count)
            EdgeKinds.RemoveRange(Outline.Count, EdgeKinds.Count - Outline.Count);
    }
}

/// <summary>穴。面の上の空き。</summary>
public sealed class LayoutHoleItem
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = "";
    public Sketch Sketch { get; set; } = new();
    public List<Pt> Outline { get; set; } = [];
    public OpeningRect? Rect { get; set; }
    public string Memo { get; set; } = "";
}
