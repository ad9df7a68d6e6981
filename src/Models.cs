/*
 * Data model for the masters: units, materials, layout materials with their expansion rules, and
 * the LayoutMasters container holding the lists. Expansion rules refer to materials by Guid Id, so
 * codes and names can change without breaking the link. The clone methods copy through a JSON
 * round trip and give the copy a new Id. Material also rounds quantities by its own unit and mode.
 */
using System.Text.Json.Serialization;

namespace LayoutHelper.Layout;

/// <summary>単位マスタ。</summary>
public sealed class Unit
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = "";
    public int Order { get; set; }
}

/// <summary>
/// 材料マスタ。工種→分類→名前・規格で見分ける。
/// </summary>
public sealed class Material
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Code { get; set; } = "";      // 人が決める番号。展開ルールからは Id で参照する
    public string Trade { get; set; } = "";     // 工種
    public string Category { get; set; } = "";  // 分類
    public string Name { get; set; } = "";      // 名前
    public string Spec { get; set; } = "";      // 規格
    public string UnitName { get; set; } = "m2";
    public decimal Price { get; set; }
    public double RoundUnit { get; set; }
    public RoundMode RoundMode { get; set; }
    public string Memo { get; set; } = "";

    /// <summary>
    /// The name alone when the spec is empty, otherwise name and spec joined by a space.
    /// </summary>
    public string Display => string.IsNullOrEmpty(Spec) ? Name : Name + " " + Spec;

    public Material Clone(string name)
    {
        // Serializing and deserializing yields a copy that shares no references with the source.
        var copy = System.Text.Json.JsonSerializer.Deserialize<Material>(
            System.Text.Json.JsonSerializer.Serialize(this))!;
        copy.Id = Guid.NewGuid();
        copy.Code = "";               // 複製は新しい材料。番号は呼ぶ側が付ける
        copy.Name = name;
        return copy;
    }

    public double ApplyRounding(double value)
    {
        // No rounding mode, or a unit of zero or less, returns the value as is.
        if (RoundMode == RoundMode.None || RoundUnit <= 0) return value;
        var units = value / RoundUnit;
        // The 1e-9 tolerance absorbs floating-point noise: 0.3 with unit 0.1 is 2.9999999999999996
        // units, which a plain floor would cut to 2. Halves round away from zero: 1.25 with unit
        // 0.5 is 2.5 units, so 3 units, or 1.5.
        units = RoundMode switch
        {
            RoundMode.Up => Math.Ceiling(units - 1e-9),
            RoundMode.Down => Math.Floor(units + 1e-9),
            _ => Math.Round(units, MidpointRounding.AwayFromZero),
        };
        return units * RoundUnit;
    }
}

/// <summary>割付材の展開ルール。展開式と係数で材料の数量を出す。</summary>
public sealed class LayoutExpansionRule
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid MaterialId { get; set; }
    public string BaseExpression { get; set; } = "";
    public double Coefficient1 { get; set; } = 1;
    public double? Coefficient2 { get; set; }   // null＝割付材の標準ロス率
    public bool Enabled { get; set; } = true;
    public string Memo { get; set; } = "";

    /// <summary>
    /// A shallow copy that keeps the same Id; every member is a value or a string.
    /// </summary>
    public LayoutExpansionRule Clone() => (LayoutExpansionRule)MemberwiseClone();
}

/// <summary>割付材。割付の仕様・ルールと、材料への展開ルールを持つ。</summary>
public sealed class LayoutMaterial
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = "";
    public int Order { get; set; }
    public string Memo { get; set; } = "";
    public LayoutMaterialSpec Spec { get; set; } = new();
    public LayoutRule Rule { get; set; } = new();
    public List<LayoutExpansionRule> Rules { get; set; } = [];
    public double LossPercent { get; set; }

    /// <summary>
    /// A loss of 5 percent gives 1.05.
    /// </summary>
    public double DefaultCoefficient2 => 1 + LossPercent / 100.0;

    public LayoutMaterial Clone(string name, int order)
    {
        var copy = System.Text.Json.JsonSerializer.Deserialize<LayoutMaterial>(
            System.Text.Json.JsonSerializer.Serialize(this))!;
        copy.Id = Guid.NewGuid();
        copy.Name = name;
        copy.Order = order;
        // Rule Ids are renewed but MaterialId is kept, so the copy expands to the same materials.
        foreach (var rule in copy.Rules) rule.Id = Guid.NewGuid();
        return copy;
    }
}

/// <summary>マスタ一式。</summary>
public sealed class LayoutMasters
{
    public List<Unit> Units { get; set; } = [];
    public List<Material> Materials { get; set; } = [];
    public List<LayoutMaterial> LayoutMaterials { get; set; } = [];

    /// <summary>
    /// Both lookups return null when no entry has the Id.
    /// </summary>
    public Material? Material(Guid id) => Materials.FirstOrDefault(m => m.Id == id);
    public LayoutMaterial? LayoutMaterial(Guid id) => LayoutMaterials.FirstOrDefault(m => m.Id == id);
}
