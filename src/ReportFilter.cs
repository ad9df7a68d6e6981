/*
 * Narrows an already expanded project result to the surfaces whose building, storey and category
 * pass three optional sets, where a null set means no narrowing. Matches decides for each surface.
 * Apply uses it to keep lines and layers only for kept surfaces, and passes project-wide warnings
 * and offcut groups through unchanged. Choices builds the option lists a caller can turn into
 * those sets. Guid.Empty stands for the "none" bucket in both the building and storey sets, so the
 * extra choices Choices appends line up with what Matches looks up.
 */
namespace LayoutHelper.Layout;

/// <summary>姿図の棟・階・区分による絞り込み。絞るのは出力側だけで、棒取りは全体で行う。</summary>
public sealed record FilterChoice(Guid Id, string Key, string Name)
{
    public override string ToString() => Name;
}

public sealed class ReportFilter
{
    /// <summary>どの棟にも属さないもの。</summary>
    public const string NoBuilding = "（棟なし）";

    /// <summary>どの階にも属さない伏図。</summary>
    public const string NoStorey = "（階なし）";

    /// <summary>区分を持たない図面。</summary>
    public const string NoCategory = "（区分なし）";

    /// <summary>何も絞らない。</summary>
    public static readonly ReportFilter All = new();

    public HashSet<Guid>? Buildings { get; init; }
    public HashSet<Guid>? Storeys { get; init; }
    public HashSet<string>? Categories { get; init; }

    /// <summary>絞っていない。このときは結果をそのまま渡す。</summary>
    public bool IsAll => Buildings is null && Storeys is null && Categories is null;

    /// <summary>表面がこの絞り込みに入るか。</summary>
    public bool Matches(LayoutProject project, LayoutSurfaceItem surface)
    {
        Storey? storey = project.Storey(surface.StoreyId);
        Guid buildingId = storey?.BuildingId ?? Guid.Empty;
        // A surface with no storey, or whose storey points at a building the project does not
        // have, is looked up as Guid.Empty, the same bucket the NoBuilding choice uses.
        bool building = Buildings is null
            || Buildings.Contains(project.Building(buildingId) is null ? Guid.Empty : buildingId);
        bool st = Storeys is null || Storeys.Contains(storey?.Id ?? Guid.Empty);
        // The category is trimmed here as in Choices, so " A " and "A" select together, and a
        // blank category matches the Key of the NoCategory choice.
        bool category = Categories is null || Categories.Contains(surface.Category.Trim());
        return building && st && category;
    }

    /// <summary>結果を絞り込む。展開は全体で終えているので、姿図だけが対象になる。</summary>
    public ProjectExpansionResult Apply(LayoutProject project, ProjectExpansionResult source)
    {
        // Returns the same instance rather than a copy.
        if (IsAll) return source;
        HashSet<Guid> keep = project.Surfaces.Where(s => Matches(project, s)).Select(s => s.Id).ToHashSet();

        ProjectExpansionResult result = new();
        // Lines with no SurfaceId are dropped whenever any set is active.
        result.Lines.AddRange(source.Lines.Where(l => l.SurfaceId is { } id && keep.Contains(id)));
        // The key is a (surface, layer) pair, so every layer of a kept surface is kept.
        foreach ((var (surface, layerId), LayerExpansion layer) in source.Layers)
        {
            if (keep.Contains(surface)) result.Layers[(surface, layerId)] = layer;
        }

        // 警告と端材は全体で求めているので、そのまま通す。
        result.Warnings.AddRange(source.Warnings);
        result.WarningItems.AddRange(source.WarningItems);
        result.OffcutGroups.AddRange(source.OffcutGroups);

        return result;
    }

    /// <summary>絞り込みのリストに出す棟・階・区分。並び順を保つ。</summary>
    public static (List<FilterChoice> Buildings, List<FilterChoice> Storeys, List<FilterChoice> Categories) Choices(
        LayoutProject project)
    {
        List<FilterChoice> buildings = project.Buildings.OrderBy(b => b.Order)
            .Select(b => new FilterChoice(b.Id, "", b.Name)).ToList();
        List<FilterChoice> storeys = project.OrderedStoreys()
            .Select(s => new FilterChoice(s.Id, "", project.StoreyLabel(s))).ToList();
        // Distinct keeps first occurrences, so categories appear in the order surfaces first use
        // them.
        List<FilterChoice> categories = project.Surfaces.Select(s => s.Category.Trim())
            .Where(c => c.Length > 0).Distinct()
            .Select(c => new FilterChoice(Guid.Empty, c, c)).ToList();

        // Same test as Matches: a missing storey or a dangling building both count as having no
        // building.
        if (project.Surfaces.Any(s => project.Storey(s.StoreyId) is not { } st
                || project.Building(st.BuildingId) is null))
            buildings.Add(new FilterChoice(Guid.Empty, "", NoBuilding));
        if (project.Surfaces.Any(s => project.Storey(s.StoreyId) is null))
            storeys.Add(new FilterChoice(Guid.Empty, "", NoStorey));
        if (project.Surfaces.Any(s => s.Category.Trim().Length == 0))
            categories.Add(new FilterChoice(Guid.Empty, "", NoCategory));

        return (buildings, storeys, categories);
    }
}
