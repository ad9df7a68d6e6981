/*
 * Builds the default master set for layouts: units, materials, and layout materials that tie a
 * panel, roll, tile, sheet or joint-only spec to expansion rules. Every Id comes from
 * StableId.From with a kind prefix and a key built from names, so rules point at materials by
 * recomputing that key through MatId rather than by holding material objects. Create runs units,
 * then materials, then layout materials, and each step appends to the same LayoutMasters. Each
 * rule pairs a material Guid with an expression over LayoutResult symbols and a coefficient.
 */
namespace LayoutHelper.Layout;

/// <summary>
/// 割付の既定台帳（単位・材料・割付材料）を作る。
/// </summary>
public static class Library
{
    /// <summary>
    /// These display names also feed LayoutMaterialId, so changing any text in one changes that
    /// layout's Guid.
    /// </summary>
    public const string GypsumBoard = "石膏ボード 12.5 910×1820";
    public const string CalciumSilicate = "ケイカル板 6 910×1820";
    public const string VinylCloth = "ビニルクロス 920巾";
    public const string Tile100 = "タイル 100角";
    public const string LongSheet = "長尺シート 1820巾";
    public const string SealJoint = "目地のみ（シール）";
    public const string CeramicSiding = "窯業系サイディング t14 455×3030 横張り";
    public const string MetalSiding = "金属サイディング 縦張り 380×3000";
    public const string WoodSiding = "窯業系サイディング t16 455×3030 横張り（木造・金具留め）";

    public static LayoutMasters Create()
    {
        var m = new LayoutMasters();
        // Materials refer to units by the UnitName string, not by Unit Id, so each unit name used
        // in AddMaterials must match an entry here exactly.
        AddUnits(m);
        AddMaterials(m);
        // MatId recomputes Guids without looking anything up, so nothing here checks that a rule's
        // material exists; a key string that differs by one character yields a Guid with no
        // matching material.
        AddLayoutMaterials(m);
        return m;
    }

    /// <summary>割付材料の決定的な ID（<c>StableId.From("layout", 名前)</c>）。</summary>
    public static Guid LayoutMaterialId(string name) => StableId.From("layout", name);

    // ------------------------------------------------------------------ units
    private static void AddUnits(LayoutMasters set)
    {
        // Order follows array position: m2 gets 0 and kg gets 8.
        var order = 0;
        string[] units = { "m2", "m", "枚", "本", "ケース", "箇所", "個", "式", "kg" };
        foreach (var u in units)
            set.Units.Add(new Unit { Id = StableId.From("unit", u), Name = u, Order = order++ });
    }

    // ----------------------------------------------------------- materials
    private static Material Mat(string trade, string category, string name, string spec, string unit) => new()
    {
        Id = StableId.From("material", $"{trade}/{category}/{name}/{spec}"),
        Trade = trade, Category = category, Name = name, Spec = spec, UnitName = unit,
        RoundUnit = unit is "m2" or "m" ? 0.01 : 1, RoundMode = RoundMode.Up,
    };

    /// <summary>
    /// Must build the same key string as Mat, including the trailing slash when spec is empty, for
    /// example 内装工事/ボード/ビス/ for the screw.
    /// </summary>
    private static Guid MatId(string trade, string category, string name, string spec = "") =>
        StableId.From("material", $"{trade}/{category}/{name}/{spec}");

    /// <summary>
    /// Mat makes every material round up, with m2 and m quantities to 0.01 and all other units to
    /// whole numbers.
    /// </summary>
    private static void AddMaterials(LayoutMasters set)
    {
        // AddLayoutMaterials repeats these trade names as literals, and they must match these
        // constants character for character for MatId to reach the same materials.
        const string interior = "内装工事";
        const string tile = "タイル工事";
        const string sealing = "シーリング工事";
        const string exterior = "外装工事";
        // Two entries share the name 窯業系サイディング but differ in spec (t14 and t16), so their Ids
        // differ; サイディング釘 and シーリング each appear once and are referenced by several layouts.
        set.Materials.AddRange(new[]
        {
            Mat(interior, "ボード", "石膏ボード", "t12.5 910×1820", "枚"),
            Mat(interior, "ボード", "ケイ酸カルシウム板", "t6 910×1820", "枚"),
            Mat(interior, "ボード", "ビス", "", "本"),
            Mat(interior, "ボード", "ジョイントテープ", "", "m"),
            Mat(interior, "ボード", "パテ処理", "", "m"),
            Mat(interior, "クロス", "ビニルクロス", "量産品 920巾", "m"),
            Mat(interior, "床", "長尺塩ビシート", "t2.0 1820巾", "m"),
            Mat(interior, "床", "溶接棒", "", "m"),
            Mat(tile, "タイル", "磁器質タイル", "100角", "枚"),
            Mat(tile, "タイル", "磁器質タイル（ケース）", "100角", "ケース"),
            Mat(tile, "役物", "出隅役物", "100角", "枚"),
            Mat(tile, "役物", "入隅役物", "100角", "枚"),
            Mat(tile, "役物", "タイル見切り", "", "m"),
            Mat(tile, "役物", "開口廻り役物", "100角", "m"),
            Mat(sealing, "シーリング", "シーリング", "", "m"),
            Mat(exterior, "サイディング", "窯業系サイディング", "t14 455×3030", "枚"),
            Mat(exterior, "サイディング", "サイディング釘", "", "本"),
            Mat(exterior, "役物", "窯業系サイディング 出隅部材", "t14 L=455", "本"),
            Mat(exterior, "役物", "窯業系サイディング 入隅部材", "t14 L=455", "本"),
            Mat(exterior, "サイディング", "金属サイディング", "縦張り 380×3000", "枚"),
            Mat(exterior, "サイディング", "金属サイディング用ビス", "", "本"),
            Mat(exterior, "役物", "金属サイディング 出隅役物", "L=3000", "本"),
            Mat(exterior, "役物", "金属サイディング 入隅役物", "L=3000", "本"),
            Mat(exterior, "役物", "土台水切り", "L=3000", "本"),
            Mat(exterior, "サイディング", "窯業系サイディング", "t16 455×3030", "枚"),
            Mat(exterior, "サイディング", "サイディング留め付け金具", "t16 通気構法用", "個"),
            Mat(exterior, "役物", "出隅コーナー材", "金属 L=3000", "本"),
            Mat(exterior, "役物", "入隅コーナー材", "金属 L=3000", "本"),
            Mat(exterior, "下地", "通気胴縁", "18×45", "m"),
            Mat(exterior, "下地", "透湿防水シート", "", "m2"),
        });
        // Codes are assigned after AddRange in list order with four-digit padding: the first
        // material gets 0001 and the thirtieth 0030.
        var number = 1;
        foreach (var material in set.Materials) material.Code = $"{number++:D4}";
    }

    // --------------------------------------------------------------- layouts
    private static LayoutExpansionRule Rule(Guid materialId, string expression,
        double coefficient1 = 1, string memo = "") => new()
    {
        Id = StableId.From("rule", $"{materialId}/{expression}"),
        MaterialId = materialId, BaseExpression = expression,
        Coefficient1 = coefficient1, Memo = memo,
    };

    /// <summary>
    /// Rule Ids depend only on material and expression, so identical rules in different layouts
    /// share an Id: ビス with A in both board layouts, サイディング釘 with A in both ceramic sidings, and
    /// 土台水切り with Ntrim in all three sidings.
    /// </summary>
    private static LayoutMaterial Layout(string name, LayoutMaterialSpec spec, LayoutRule rule,
        params LayoutExpansionRule[] rules) => new()
    {
        Id = LayoutMaterialId(name), Name = name, Spec = spec, Rule = rule, Rules = rules.ToList(),
    };

    private static void AddLayoutMaterials(LayoutMasters set)
    {
        // Kept in a local because both board layouts reference the same screw material; the other
        // rules compute their Guid inline.
        var screw = MatId("内装工事", "ボード", "ビス");
        // The third Rule argument is Coefficient1, for example 25 against net area A for board
        // screws, as the memo 25本/㎡ states. The tile spec uses 95 mm pieces with 5 mm joints, so
        // one tile plus one joint spans 100 mm. Only the two boards set MinEdgeMm to 300, and only
        // the two 455×3030 horizontal sidings use the Running stagger pattern. SealJoint has no
        // piece size, only joint pitches of 910 along U and 0 along V.
        set.LayoutMaterials.AddRange(new[]
        {
            Layout(GypsumBoard,
                new LayoutMaterialSpec { Kind = LayoutKind.Panel, PieceWidth = 910, PieceHeight = 1820 },
                new LayoutRule { MinEdgeMm = 300 },
                Rule(MatId("内装工事", "ボード", "石膏ボード", "t12.5 910×1820"), "N"),
                Rule(screw, "A", 25, "25本/㎡"),
                Rule(MatId("内装工事", "ボード", "ジョイントテープ"), "Lv"),
                Rule(MatId("内装工事", "ボード", "パテ処理"), "Lj")),
            Layout(CalciumSilicate,
                new LayoutMaterialSpec { Kind = LayoutKind.Panel, PieceWidth = 910, PieceHeight = 1820 },
                new LayoutRule { MinEdgeMm = 300 },
                Rule(MatId("内装工事", "ボード", "ケイ酸カルシウム板", "t6 910×1820"), "N"),
                Rule(screw, "A", 25, "25本/㎡")),
            Layout(VinylCloth,
                new LayoutMaterialSpec { Kind = LayoutKind.Roll, RollWidth = 920, RollLength = 50000, Allowance = 100 },
                new LayoutRule(),
                Rule(MatId("内装工事", "クロス", "ビニルクロス", "量産品 920巾"), "Ls")),
            Layout(Tile100,
                new LayoutMaterialSpec { Kind = LayoutKind.Tile, PieceWidth = 95, PieceHeight = 95, JointWidth = 5,
                    OutsideCornerPieceMm = 100, InsideCornerPieceMm = 100 },
                new LayoutRule(),
                Rule(MatId("タイル工事", "タイル", "磁器質タイル", "100角"), "N"),
                Rule(MatId("タイル工事", "タイル", "磁器質タイル（ケース）", "100角"), "Ncase"),
                Rule(MatId("タイル工事", "役物", "出隅役物", "100角"), "Nout"),
                Rule(MatId("タイル工事", "役物", "入隅役物", "100角"), "Nin"),
                Rule(MatId("タイル工事", "役物", "タイル見切り"), "Ltrim"),
                Rule(MatId("タイル工事", "役物", "開口廻り役物", "100角"), "Lo")),
            Layout(LongSheet,
                new LayoutMaterialSpec { Kind = LayoutKind.Sheet, RollWidth = 1820, RollLength = 20000, Allowance = 100 },
                new LayoutRule(),
                Rule(MatId("内装工事", "床", "長尺塩ビシート", "t2.0 1820巾"), "Ls"),
                Rule(MatId("内装工事", "床", "溶接棒"), "Lv", 1, "継ぎ目")),
            Layout(SealJoint,
                new LayoutMaterialSpec { Kind = LayoutKind.JointOnly, JointPitchU = 910, JointPitchV = 0 },
                new LayoutRule(),
                Rule(MatId("シーリング工事", "シーリング", "シーリング"), "Lj")),
            Layout(CeramicSiding,
                new LayoutMaterialSpec { Kind = LayoutKind.Panel, PieceWidth = 3030, PieceHeight = 455,
                    OutsideCornerPieceMm = 455, InsideCornerPieceMm = 455, TrimPieceMm = 3000, OutsideCornerWidthMm = 75 },
                new LayoutRule { Pattern = StaggerPattern.Running },
                Rule(MatId("外装工事", "サイディング", "窯業系サイディング", "t14 455×3030"), "N"),
                Rule(MatId("外装工事", "サイディング", "サイディング釘"), "A", 10, "目安 10本/㎡（胴縁 455 ピッチ・上下 2 列）"),
                Rule(MatId("シーリング工事", "シーリング", "シーリング"), "Lv+Lo", 1, "縦目地＋開口の周り"),
                Rule(MatId("外装工事", "役物", "窯業系サイディング 出隅部材", "t14 L=455"), "Nout"),
                Rule(MatId("外装工事", "役物", "窯業系サイディング 入隅部材", "t14 L=455"), "Nin"),
                Rule(MatId("外装工事", "役物", "土台水切り", "L=3000"), "Ntrim")),
            Layout(MetalSiding,
                new LayoutMaterialSpec { Kind = LayoutKind.Panel, PieceWidth = 380, PieceHeight = 3000,
                    OutsideCornerPieceMm = 3000, InsideCornerPieceMm = 3000, TrimPieceMm = 3000 },
                new LayoutRule(),
                Rule(MatId("外装工事", "サイディング", "金属サイディング", "縦張り 380×3000"), "N"),
                Rule(MatId("外装工事", "サイディング", "金属サイディング用ビス"), "A", 6, "目安 6本/㎡（横胴縁 455 ピッチ）"),
                Rule(MatId("シーリング工事", "シーリング", "シーリング"), "Lo", 1, "開口の周り"),
                Rule(MatId("外装工事", "役物", "金属サイディング 出隅役物", "L=3000"), "Nout"),
                Rule(MatId("外装工事", "役物", "金属サイディング 入隅役物", "L=3000"), "Nin"),
                Rule(MatId("外装工事", "役物", "土台水切り", "L=3000"), "Ntrim")),
            Layout(WoodSiding,
                new LayoutMaterialSpec { Kind = LayoutKind.Panel, PieceWidth = 3030, PieceHeight = 455,
                    OutsideCornerPieceMm = 3000, InsideCornerPieceMm = 3000, TrimPieceMm = 3000, OutsideCornerWidthMm = 75 },
                new LayoutRule { Pattern = StaggerPattern.Running },
                Rule(MatId("外装工事", "サイディング", "窯業系サイディング", "t16 455×3030"), "N"),
                Rule(MatId("外装工事", "サイディング", "サイディング留め付け金具", "t16 通気構法用"), "A", 5, "目安 5個/㎡（胴縁 455 ピッチ × 段 455）"),
                Rule(MatId("外装工事", "サイディング", "サイディング釘"), "A", 10, "目安 10本/㎡（金具 1 個に 2 本）"),
                Rule(MatId("シーリング工事", "シーリング", "シーリング"), "Lv+Lo+Lout+Lin", 1, "縦目地＋開口の周り＋コーナー材の際"),
                Rule(MatId("外装工事", "役物", "出隅コーナー材", "金属 L=3000"), "Nout"),
                Rule(MatId("外装工事", "役物", "入隅コーナー材", "金属 L=3000"), "Nin"),
                Rule(MatId("外装工事", "役物", "土台水切り", "L=3000"), "Ntrim"),
                Rule(MatId("外装工事", "下地", "通気胴縁", "18×45"), "A", 2.2, "目安 2.2 m/㎡（縦胴縁 455 ピッチ）"),
                Rule(MatId("外装工事", "下地", "透湿防水シート"), "A", 1.1, "重ね代 1 割")),
        });
        // Order mirrors list position, from GypsumBoard at 0 to WoodSiding at 8.
        var order = 0;
        foreach (var layout in set.LayoutMaterials) layout.Order = order++;
    }
}
