/*
 * Gathers what ProjectExpansion.Expand returns: detail lines, warnings, one LayerExpansion per
 * surface and layer, and the offcut boards shared across drawings. Of looks a layer's expansion up
 * by surface and layer and gives null for a pair that has none.
 */
namespace LayoutHelper.Layout;

/// <summary>警告（場所つき）。</summary>
public sealed record LayoutWarning(Guid SurfaceId, Guid? LayerId, string Place, string Message)
{
    /// <summary>警告ダイアログに出す１行。</summary>
    public string Text => Place + "：" + Message;
}

/// <summary>プロジェクト展開の結果（部材図に乗る明細・警告・面と層ごとの展開・
/// 図をまたぐ板の使い回し）。</summary>
public sealed class ProjectExpansionResult
{
    public List<LayoutDetailLine> Lines { get; } = [];
    /// <summary>警告の文面（警告ダイアログ）</summary>
    public List<string> Warnings { get; } = [];

    /// <summary>警告の場所つき（上の文面を作る元）。</summary>
    public List<LayoutWarning> WarningItems { get; } = [];

    /// <summary>警告を１つ積む（文面と場所つきの警告をそろえて入れる）。</summary>
    public void AddWarning(LayoutWarning warning)
    {
        // Text first, then the item, so a warning added here sits at the same index in Warnings
        // and WarningItems; adding to either list directly breaks that pairing.
        Warnings.Add(warning.Text);
        WarningItems.Add(warning);
    }
    /// <summary>面と層ごとの展開結果。</summary>
    public Dictionary<(Guid SurfaceId, Guid LayerId), LayerExpansion> Layers { get; } = [];
    /// <summary>材料ごとに図をまたいで使い回した「切物を取る板」。</summary>
    public List<OffcutGroup> OffcutGroups { get; } = [];

    /// <summary>面と層の展開結果（なければ null）。</summary>
    public LayerExpansion? Of(Guid surfaceId, Guid layerId) =>
        Layers.TryGetValue((surfaceId, layerId), out var r) ? r : null;
}
