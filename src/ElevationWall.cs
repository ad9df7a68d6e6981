namespace LayoutHelper.Layout;

/// <summary>
/// 입면 벽체 레퍼런스. Length=가로(mm), Height=세로(mm).
/// </summary>
public sealed record ElevationWall(
    int    Edge,
    string Letter,
    double LengthMm,
    double HeightMm,
    Pt     Left,
    Pt     Right,
    EdgeKind LeftKind,
    EdgeKind RightKind);
