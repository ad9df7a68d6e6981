/*
 * Immutable result records: a piece at a grid cell, a roll strip with its cut length and fitted
 * outline, and a joint line.
 */
namespace LayoutHelper.Layout;

/// <summary>
/// 割付けた一区画。(Column, Row) が格子の位置。
/// </summary>
public sealed record LayoutPiece(
    PieceKind Kind,
    double WidthMm, double HeightMm, double AreaMm2,
    int Column, int Row,
    IReadOnlyList<Pt> Shape);

/// <summary>
/// 長尺品を敷いた一本の帯。
/// </summary>
public sealed record LayoutStrip(
    int Index, double WidthMm, double SpanMm, double CutLengthMm,
    IReadOnlyList<Pt> Shape, IReadOnlyList<Pt> Fitted);

/// <summary>
/// 目地の線。
/// </summary>
public sealed record LayoutLine(Pt From, Pt To, bool Vertical)
{
    /// <summary>
    /// Computed on each access from the two end points.
    /// </summary>
    public double LengthMm => From.DistanceTo(To);
}
