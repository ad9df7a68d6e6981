/*
 * Forms the root of a project as flat lists linked by Guid fields rather than by nesting. Storeys
 * point to buildings through BuildingId, and surfaces point to storeys through StoreyId. The id
 * lookups scan a list and return null when nothing matches, and the ordering and labels follow
 * these links. Items belong to a drawing through their sketch's DrawingId, which UsageOf counts
 * and RemoveDrawing uses to cascade deletions.
 */
namespace LayoutHelper.Layout;

/// <summary>プロジェクト。図面も部材表も積み上げ表もこの中にある。</summary>
public sealed class LayoutProject
{
    public const int CurrentFormatVersion = 1;

    public int FormatVersion { get; set; } = CurrentFormatVersion;
    public ProjectInfo Info { get; set; } = new();
    public ProjectSettings Settings { get; set; } = new();
    public LayoutMasters Masters { get; set; } = new();

    /// <summary>図面。紙1枚の取り込みが1つ。</summary>
    public List<Drawing> Drawings { get; set; } = [];
    /// <summary>棟。</summary>
    public List<BuildingBlock> Buildings { get; set; } = [];
    /// <summary>階。</summary>
    public List<Storey> Storeys { get; set; } = [];
    /// <summary>面。</summary>
    public List<LayoutSurfaceItem> Surfaces { get; set; } = [];
    /// <summary>寸法線。</summary>
    public List<DimensionLine> Dimensions { get; set; } = [];
    /// <summary>梁・柱・手すりの個体。</summary>
    public List<BeamItem> Beams { get; set; } = [];

    public Drawing? Drawing(Guid id) => Drawings.FirstOrDefault(d => d.Id == id);
    public BuildingBlock? Building(Guid id) => Buildings.FirstOrDefault(b => b.Id == id);
    public Storey? Storey(Guid id) => Storeys.FirstOrDefault(s => s.Id == id);
    public LayoutSurfaceItem? Surface(Guid id) => Surfaces.FirstOrDefault(s => s.Id == id);

    public BuildingBlock? BuildingOf(Storey storey) => Building(storey.BuildingId);

    /// <summary>
    /// Storeys are sorted by building order, then by storey order within the building. A storey
    /// whose building cannot be found sorts last through int.MaxValue, and OrderBy is stable, so
    /// ties keep their list order.
    /// </summary>
    public IEnumerable<Storey> OrderedStoreys() => Storeys
        .OrderBy(s => BuildingOf(s)?.Order ?? int.MaxValue)
        .ThenBy(s => s.Order);

    public IEnumerable<LayoutSurfaceItem> SurfacesOf(Guid storeyId) =>
        Surfaces.Where(s => s.StoreyId == storeyId).OrderBy(s => s.Order);

    /// <summary>「本棟／1階」のような階の名前。</summary>
    public string StoreyLabel(Storey? storey)
    {
        if (storey == null) return "（なし）";
        // The building prefix appears only when there are two or more buildings and this storey's
        // building is found; otherwise only the storey name is shown.
        return Buildings.Count > 1 && BuildingOf(storey) is { } b
            ? b.Name + "／" + storey.Name
            : storey.Name;
    }

    public string SurfacePath(LayoutSurfaceItem surface)
    {
        var storey = Storey(surface.StoreyId);
        var name = string.IsNullOrWhiteSpace(surface.Name) ? "（無名の面）" : surface.Name;
        // A surface whose storey cannot be found shows only its own name.
        return storey == null ? name : StoreyLabel(storey) + " " + name;
    }

    /// <summary>案件名。決まっていなければ「無題」で間に合わせる。</summary>
    public string DisplayName =>
        string.IsNullOrWhiteSpace(Info.Name) ? "無題" : Info.Name;

    /// <summary>この図面の線がどこに使われているか。</summary>
    public DrawingUsage UsageOf(Guid drawingId)
    {
        // Sketches without points never count, so an item with no points is not tied to this
        // drawing even when its DrawingId matches.
        bool MyPage(Sketch sketch) => !sketch.IsEmpty && sketch.DrawingId == drawingId;

        var surfaces = Surfaces.Where(s => MyPage(s.Sketch)).ToList();
        // Holes are counted only on surfaces that are not themselves from this page, because those
        // surfaces are removed whole together with their holes. A hole from this page on a surface
        // from another page counts once.
        var marks = Surfaces.Except(surfaces).Sum(s => s.Holes.Count(h => MyPage(h.Sketch)));
        var dims = Dimensions.Count(d => MyPage(d.Sketch));
        return new DrawingUsage(surfaces.Count, marks, dims);
    }

    /// <summary>図面を外し、その線で描いたものも外す。外す前の使われ方を返す。</summary>
    public DrawingUsage RemoveDrawing(Guid drawingId)
    {
        bool MyPage(Sketch sketch) => !sketch.IsEmpty && sketch.DrawingId == drawingId;

        // Usage is measured before anything is removed, so the caller learns what was lost.
        var usage = UsageOf(drawingId);
        Surfaces.RemoveAll(s => MyPage(s.Sketch));
        // Surfaces that remain lose only the holes drawn on this page.
        foreach (var s in Surfaces) s.Holes.RemoveAll(h => MyPage(h.Sketch));
        Dimensions.RemoveAll(d => MyPage(d.Sketch));
        // ToList takes a snapshot of the matches, so any change Beams.Remove makes to the list
        // cannot break the loop. The full type name is needed because the Beams property hides the
        // type of the same name.
        foreach (var b in Beams.Where(b => MyPage(b.Sketch)).ToList())
            LayoutHelper.Layout.Beams.Remove(this, b);
        // The drawing itself is removed last; an unknown id removes nothing here, but the counts
        // are still returned.
        Drawings.RemoveAll(d => d.Id == drawingId);
        return usage;
    }

    /// <summary>空の案件。棟と階を1つずつ置いて始める。</summary>
    public static LayoutProject CreateNew()
    {
        // A new project gets one building and one storey linked by BuildingId, so StoreyLabel
        // shows only the storey name until a second building is added.
        var project = new LayoutProject { Masters = Library.Create() };
        var building = new BuildingBlock { Name = "本棟" };
        project.Buildings.Add(building);
        project.Storeys.Add(new Storey { BuildingId = building.Id, Name = "1階" });
        return project;
    }
}
