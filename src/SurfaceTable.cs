using LayoutHelper.Layout.Formula;

namespace LayoutHelper.Layout;

/// <summary>
/// 面の表に表示する結果の 1 行。
/// </summary>
/// <param name="SurfaceId">面の Id（該当行を見つける用）。</param>
/// <param name="LayerId">層の Id。</param>
/// <param name="Storey">階の表示名。</param>
/// <param name="Surface">面の名前。</param>
/// <param name="Part">床・天井・壁。</param>
/// <param name="LayerNumber">面の中の層の番号（1 から数える）。</param>
/// <param name="Material">材料情報マスタの名前。</param>
/// <param name="Kind">割付の種類。</param>
/// <param name="Full">フル = Nf。</param>
/// <param name="Cut">カット = Nc。</param>
/// <param name="Total">全体 = N。</param>
/// <param name="Reused">再利用 = Nr。</param>
/// <param name="AreaM2">面積 A。</param>
/// <param name="CoveredM2">貼り面積 Ac。</param>
/// <param name="JointM">つなぎ目の長さ Lj。</param>
/// <param name="Strips">個数 Ns。</param>
/// <param name="StripM">長さ Ls。</param>
/// <param name="Rolls">Nroll。</param>
/// <param name="Warnings">警告件数。</param>
public sealed record SurfaceTableRow(
    Guid SurfaceId,
    Guid LayerId,
    string Storey,
    string Surface,
    SurfacePart Part,
    int LayerNumber,
    string Material,
    LayoutKind? Kind,
    double Full,
    double Cut,
    double Total,
    double Reused,
    double AreaM2,
    double CoveredM2,
    double JointM,
    double Strips,
    double StripM,
    double Rolls,
    int Warnings);

/// <summary>面の表。</summary>
public static class SurfaceTable
{
    /// <summary>表の行を並び順（階順 → 面の順）どおりに作る。</summary>
    public static List<SurfaceTableRow> Rows(
        LayoutProject project, ProjectExpansionResult result)
    {
        var rows = new List<SurfaceTableRow>();

        // Maps each storey Id to its position in the ordered storey list, so surfaces can be
        // sorted by storey order rather than by Id.
        var storeyOrder = project.OrderedStoreys()
            .Select((s, i) => (Id: s.Id, Index: i))
            .ToDictionary(x => x.Id, x => x.Index);

        // Surfaces whose storey is not in the list sort last via int.MaxValue; within a storey,
        // the surface's own Order decides.
        var order = project.Surfaces
            .OrderBy(s => storeyOrder.TryGetValue(s.StoreyId, out var index) ? index : int.MaxValue)
            .ThenBy(s => s.Order);

        foreach (var surface in order)
        {
            var storey = project.StoreyLabel(project.Storey(surface.StoreyId));
            // Counts every layer, including skipped ones, so the number shown always matches the
            // layer's position in the surface.
            var layerNumber = 0;
            foreach (var layer in surface.Layers)
            {
                layerNumber++;
                var layout = result.Of(surface.Id, layer.Id)?.Layout;
                // Layers with no layout get no row, but their number is still consumed above, so
                // layer numbers in the table can have gaps.
                if (layout is null) continue; // 形状が解けなかった層（警告に出ている）

                // The material may be missing from the masters; the row then shows a placeholder
                // name and a null kind instead of failing.
                var material = project.Masters.LayoutMaterial(layer.LayoutMaterialId);

                // Every quantity is read by symbol from the layout, so a symbol the layout does
                // not define surfaces here, not later.
                double Q(string symbol) => layout.Q(symbol).Value;

                rows.Add(new SurfaceTableRow(
                    surface.Id,
                    layer.Id,
                    storey,
                    surface.Name,
                    surface.Part,
                    layerNumber,
                    material?.Name ?? "（マスタにありません）",
                    material?.Spec.Kind,
                    Q("Nf"),
                    Q("Nc"),
                    Q("N"),
                    Q("Nr"),
                    Q("A"),
                    Q("Ac"),
                    Q("Lj"),
                    Q("Ns"),
                    Q("Ls"),
                    Q("Nroll"),
                    layout.Warnings.Count));
            }
        }

        return rows;
    }
}
