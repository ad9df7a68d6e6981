/*
 * Expands every layer of every surface into numbered lines, storey by storey and then by surface
 * order, and collects warnings. When offcut reuse across surfaces is on, a first pass lays out
 * each layer and shares offcut sheets across all of them through OffcutReuse.ShareAcross. The
 * second pass then expands each layer from those stored results.
 */
namespace LayoutHelper.Layout;

/// <summary>プロジェクト全体を本物にして、面の列FIDを振る下ごしらえ。</summary>
public static class ProjectExpansion
{
    public static ProjectExpansionResult Expand(LayoutProject project)
    {
        var result = new ProjectExpansionResult();
        var order = 0;

        var storeyOrder = project.OrderedStoreys()
            .Select((s, i) => (s.Id, i)).ToDictionary(x => x.Id, x => x.i);
        // Surfaces whose storey is not in the ordered list sort last; the query is deferred, so
        // both loops below re-run the same sort.
        var surfaces = project.Surfaces
            .OrderBy(s => storeyOrder.TryGetValue(s.StoreyId, out var at) ? at : int.MaxValue)
            .ThenBy(s => s.Order);

        // オフカット再利用は全面の余りを合わせて束ねる。
        // 付け替える前の一式計算を先に済ませて取っておく。
        var plan = new Dictionary<(Guid, Guid), LayoutResult>();
        if (project.Settings.ReuseOffcutsAcrossSurfaces)
        {
            var items = new List<OffcutReuse.Item>();
            foreach (var surface in surfaces)
            {
                var engine = Beams.EngineSurface(project, surface);
                foreach (var layer in surface.Layers)
                {
                    var material = project.Masters.LayoutMaterial(layer.LayoutMaterialId);
                    if (material == null) continue;
                    var laid = LayoutExpansion.Layout(
                        engine, layer, material, project.Settings.FullToleranceMm);
                    // The same LayoutResult goes to ShareAcross, which rewrites its Offcut and Nr
                    // quantity in place, so the second pass sees the shared plan.
                    plan[(surface.Id, layer.Id)] = laid;
                    items.Add(new OffcutReuse.Item(material.Id, material.Name,
                        CutLists.PlaceName(project, surface), laid));
                }
            }
            result.OffcutGroups.AddRange(OffcutReuse.ShareAcross(items));
        }

        foreach (var surface in surfaces)
        {
            var storey = project.Storey(surface.StoreyId);
            var path = project.SurfacePath(surface);
            // A surface without a storey is still expanded, and its lines then carry no building
            // or storey.
            if (storey == null)
                result.AddWarning(new LayoutWarning(surface.Id, null, path, "階がありません"));
            if (surface.Layers.Count == 0) continue;

            var engineSurface = Beams.EngineSurface(project, surface);
            foreach (var layer in surface.Layers)
            {
                // With reuse off, or for a layer whose material was not found in the first pass,
                // no stored result exists and null is passed.
                var expansion = LayoutExpansion.Expand(engineSurface, layer,
                    project.Masters, plan.GetValueOrDefault((surface.Id, layer.Id)),
                    project.Settings.FullToleranceMm);
                result.Layers[(surface.Id, layer.Id)] = expansion;

                foreach (var line in expansion.Lines)
                {
                    line.BuildingId = storey?.BuildingId;
                    line.StoreyId = storey?.Id;
                    line.SurfaceId = surface.Id;
                    // The order counter runs on across all surfaces and layers, so line order
                    // follows the sort above.
                    line.Order = order++;
                    result.Lines.Add(line);
                }

                foreach (var w in expansion.Warnings)
                    result.AddWarning(new LayoutWarning(surface.Id, layer.Id, path, w));
            }
        }
        return result;
    }
}
