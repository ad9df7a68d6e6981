/*
 * Plain data types that describe a layout. LayoutSurface holds the area to cover, with its
 * outline, holes and edge kinds. LayoutMaterialSpec holds piece, roll, joint, corner and case
 * sizes, and LayoutRule holds angle, stagger, base point, margins and joint modes. Apart from
 * default values and a shallow clone, they carry no logic.
 */
namespace LayoutHelper.Layout;

/// <summary>
/// 面の形。
/// </summary>
public sealed class LayoutSurface
{
    public string Name { get; set; } = "";

    /// <summary>
    /// 外周。
    /// </summary>
    public List<Pt> Outline { get; set; } = [];

    public List<LayoutHole> Holes { get; set; } = [];

    /// <summary>
    /// 辺ごとの種類。
    /// </summary>
    public List<EdgeKind> EdgeKinds { get; set; } = [];
}

/// <summary>
/// 抜き。
/// </summary>
public sealed class LayoutHole
{
    public string Name { get; set; } = "";
    public List<Pt> Outline { get; set; } = [];
}

/// <summary>
/// 面付けられる一つの形と、その寸法。
/// </summary>
public sealed class LayoutMaterialSpec
{
    public LayoutKind Kind { get; set; }
    /// <summary>
    /// With these defaults a piece is 910 by 1820 mm.
    /// </summary>
    public double PieceWidth { get; set; } = 910;
    public double PieceHeight { get; set; } = 1820;

    /// <summary>
    /// With these defaults a roll is 920 mm wide and 50000 mm long, with a 100 mm allowance.
    /// </summary>
    public double RollWidth { get; set; } = 920;

    /// <summary>
    /// 長尺品の長さ（mm）。
    /// </summary>
    public double RollLength { get; set; } = 50000;

    public double Allowance { get; set; } = 100;

    public double JointWidth { get; set; }

    public double PatternRepeat { get; set; }

    public double OutsideCornerPieceMm { get; set; }

    public double InsideCornerPieceMm { get; set; }

    public double TrimPieceMm { get; set; }

    public double OpeningTrimPieceMm { get; set; }

    public double OutsideCornerWidthMm { get; set; }

    public double KerfMm { get; set; }

    /// <summary>
    /// 1ケースの枚数（入数）。
    /// </summary>
    public double PiecesPerCase { get; set; }

    public double JointPitchU { get; set; }

    public double JointPitchV { get; set; }
}

/// <summary>
/// 面付けの規則。
/// </summary>
public sealed class LayoutRule
{
    public double AngleDeg { get; set; }
    public bool Turned { get; set; }
    public StaggerPattern Pattern { get; set; }

    public double StaggerMm { get; set; }

    public bool StaggerColumns { get; set; }

    public AxisBaseMode BaseU { get; set; }

    public AxisBaseMode BaseV { get; set; }

    public Pt BasePoint { get; set; }

    public bool KeepFullWhenNarrow { get; set; }

    public double MinEdgeMm { get; set; }

    /// <summary>
    /// Starts true, while the other flags in this rule start false.
    /// </summary>
    public bool AutoMinEdge { get; set; } = true;

    public double MarginLeft { get; set; }

    public double MarginRight { get; set; }

    public double MarginBottom { get; set; }

    public double MarginTop { get; set; }

    public JointLayoutMode JointModeU { get; set; }

    public JointLayoutMode JointModeV { get; set; }

    /// <summary>
    /// A shallow MemberwiseClone, unlike the JSON round trip that LayoutLayer uses for its copies.
    /// </summary>
    public LayoutRule Clone() => (LayoutRule)MemberwiseClone();
}
