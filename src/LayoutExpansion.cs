/*
 * Turns a layer's layout material into bill-of-materials lines. Layout applies the layer's spec
 * and rule overrides and runs LayoutEngine. Expand then evaluates each enabled rule's base
 * expression against that layout's quantities and emits one LayoutDetailLine per nonzero result. A
 * first coefficient of 0 becomes 1, and a second coefficient of 0 or null takes the material's
 * default. Problems found along the way become warnings on the returned LayerExpansion, next to
 * the layout's own warnings, rather than lines.
 */
using System.Text.RegularExpressions;

namespace LayoutHelper.Layout;

/// <summary>
/// 展開した結果。明細の行と注意の文。
/// </summary>
public sealed class LayerExpansion
{
    /// <summary>
    /// Keeps its empty default when Expand stops early because the layout material is missing from
    /// the masters.
    /// </summary>
    public LayoutResult Layout { get; init; } = new();
    public List<LayoutDetailLine> Lines { get; } = [];
    public List<string> Warnings { get; } = [];
}

/// <summary>
/// 割付の計算と、その割付から使用量を取り出す処理。
/// </summary>
public static class LayoutExpansion
{
    /// <summary>
    /// 層の訂正を掛けて面に割付けます。
    /// </summary>
    public static LayoutResult Layout(LayoutSurface surface, LayoutLayer layer,
        LayoutMaterial material, double fullToleranceMm = LayoutEngine.DefaultFullToleranceMm)
        => LayoutEngine.Run(surface, layer.EffectiveSpec(material),
            layer.EffectiveRule(material), fullToleranceMm);

    /// <summary>
    /// 割付から使用量を取り出して、明細の行にします。
    /// </summary>
    /// <param name="surface">面</param>
    /// <param name="layer">層</param>
    /// <param name="masters">材料データ</param>
    /// <param name="layout">配置。無ければここで割付ける</param>
    /// <param name="fullToleranceMm">割付に渡す許容差（mm）</param>
    public static LayerExpansion Expand(LayoutSurface? surface, LayoutLayer layer,
        LayoutMasters masters, LayoutResult? layout = null, double fullToleranceMm = LayoutEngine.DefaultFullToleranceMm)
    {
        // An unknown material id ends expansion here: the result has one warning, no lines and a
        // default layout.
        var material = masters.LayoutMaterial(layer.LayoutMaterialId);
        if (material is null)
            return new LayerExpansion { Warnings = { "層の割付材がマスタにありません" } };

        // A layout passed in is used as it is, so the surface is only needed for layout when none
        // is given.
        layout ??= Layout(surface!, layer, material, fullToleranceMm);
        var result = new LayerExpansion { Layout = layout };
        result.Warnings.AddRange(layout.Warnings);

        // Counts only the lines actually added, so skipped rules leave no gaps in Order.
        var order = 0;
        foreach (var expansion in material.Rules)
        {
            if (!expansion.Enabled) continue;

            if (!BaseExpression.TryEvaluate(expansion.BaseExpression, layout.Quantities,
                    out var value, out var error))
            {
                result.Warnings.Add($"{material.Name} の「{expansion.BaseExpression}」を計算できません（{error}）");
                continue;
            }

            // A tile spec with no pieces per case makes any rule that names Ncase as a whole word
            // meaningless, so that rule is dropped with a warning. Evaluation runs first, so an
            // expression that fails to evaluate reports its own error instead.
            if (layer.EffectiveSpec(material) is { Kind: LayoutKind.Tile, PiecesPerCase: <= 0 } spec
                && Regex.IsMatch(expansion.BaseExpression, @"\bNcase\b"))
            {
                result.Warnings.Add($"{material.Name} の入数が入っていないので、ケース数の行は出しません（割付材マスタの「入数」に 1 ケースの枚数を入れてください）");
                continue;
            }
            // Results that are empty or smaller than 1e-9 in magnitude give no line and no
            // warning.
            if (value.IsEmpty || Math.Abs(value.Value) < 1e-9) continue;

            // The used material is looked up only after the value is known to be nonzero.
            var used = masters.Material(expansion.MaterialId);
            if (used is null)
            {
                result.Warnings.Add($"{material.Name} の展開ルールに、無くなった材料が指定されています");
                continue;
            }

            // A missing surface, allowed when a layout was passed in, is labelled like a blank name.
            result.Lines.Add(new LayoutDetailLine
            {
                SurfaceName = Label(surface),
                LayerId = layer.Id,
                LayoutMaterialName = material.Name,
                Trade = used.Trade,
                Category = used.Category,
                Name = used.Display,
                MaterialId = used.Id,
                Formula = value.Text,
                FormulaClean = value.CleanText,
                Result = value.Value,
                Coefficient1 = expansion.Coefficient1 == 0 ? 1 : expansion.Coefficient1,
                Coefficient2 = expansion.Coefficient2 is 0 or null ? material.DefaultCoefficient2 : expansion.Coefficient2.Value,
                UnitName = used.UnitName,
                Memo = expansion.Memo,
                Order = order++,
            });
        }
        return result;
    }

    /// <summary>
    /// Names made only of whitespace count as blank here too.
    /// </summary>
    private static string Label(LayoutSurface? surface)
        => string.IsNullOrWhiteSpace(surface?.Name) ? "面" : surface.Name;
}// LayoutExpansion
