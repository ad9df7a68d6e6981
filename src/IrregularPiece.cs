using System.Collections.Generic;

namespace LayoutHelper.Layout;

/// <summary>
/// 変形板ひとつ分の記録。寸法は外周矩形、位置は面の基準角から、
/// 輪郭の辺は外周矩形の左下を原点にした座標で持つ。
/// </summary>
public sealed record IrregularPiece(
    string Storey,
    string Surface,
    int LayerNumber,
    string Material,
    int Number,
    double WidthMm,
    double HeightMm,
    double AreaM2,
    double X,
    double Y,
    List<(Pt, Pt)> Edges);
