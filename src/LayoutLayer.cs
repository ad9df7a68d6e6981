/*
 * Holds one layer's overrides of a layout material's rule, spec and base point, and merges them
 * with the material on demand. EffectiveRule and EffectiveSpec return deep copies made by a JSON
 * round trip. The Edit and Move methods therefore change a copy and store it as the override, and
 * the material itself is left untouched.
 */
using System.Text.Json;

namespace LayoutHelper.Layout;

/// <summary>
/// 層に一時で掛けた訂正。訂正していないものは割付材マスタのそのままです。
/// </summary>
public sealed class LayoutLayer
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid LayoutMaterialId { get; set; }
    public string Memo { get; set; } = "";

    /// <summary>
    /// その層だけの訂正。
    /// </summary>
    public LayoutRule? RuleOverride { get; set; }

    /// <summary>
    /// その層だけの訂正。
    /// </summary>
    public LayoutMaterialSpec? SpecOverride { get; set; }

    /// <summary>
    /// 訂正した起点。
    /// </summary>
    public Pt? BasePoint { get; set; }

    /// <summary>
    /// この層で使う割付ルール。
    /// </summary>
    public LayoutRule EffectiveRule(LayoutMaterial material)
    {
        var rule = Copy(RuleOverride ?? material.Rule);
        // The separate BasePoint wins over any point the copied rule carries.
        if (BasePoint is { } bp) rule.BasePoint = bp;
        return rule;
    }

    /// <summary>
    /// 起点を動かす。動かしたら、起点はどちらの軸もその点で決める。
    /// </summary>
    public void MoveBasePoint(LayoutMaterial material, Pt point)
    {
        var rule = EffectiveRule(material);
        rule.BaseU = AxisBaseMode.Point;
        rule.BaseV = AxisBaseMode.Point;
        rule.BasePoint = point;
        RuleOverride = rule;
        BasePoint = point;
    }

    /// <summary>
    /// 割付ルールをこの層だけ訂正する。
    /// </summary>
    public void EditRule(LayoutMaterial material, Action<LayoutRule> edit)
    {
        var rule = EffectiveRule(material);
        edit(rule);
        RuleOverride = rule;
        // Keeps BasePoint in step with the edited rule. Without this, the next EffectiveRule would
        // put the old point back over the edit.
        if (BasePoint is not null) BasePoint = rule.BasePoint;
    }

    /// <summary>
    /// 面付けられる形をこの層だけ訂正します。
    /// </summary>
    public void EditSpec(LayoutMaterial material, Action<LayoutMaterialSpec> edit)
    {
        var spec = EffectiveSpec(material);
        edit(spec);
        SpecOverride = spec;
    }

    /// <summary>
    /// 訂正を外します。
    /// </summary>
    public void ResetToMaterial()
    {
        RuleOverride = null;
        SpecOverride = null;
        BasePoint = null;
    }

    /// <summary>この層の寸法
    /// </summary>
    public LayoutMaterialSpec EffectiveSpec(LayoutMaterial material)
        => Copy(SpecOverride ?? material.Spec);

    /// <summary>
    /// Copies only what System.Text.Json serializes, so any member it skips comes back with its
    /// default value.
    /// </summary>
    private static T Copy<T>(T value)
        => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value))!;
}// LayoutLayer
