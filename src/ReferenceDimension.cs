namespace LayoutHelper.Layout;

/// <summary>
/// 図面上の 2 点と、その間の実寸（mm）。
/// </summary>
public sealed record ReferenceDimension(Pt A, Pt B, double ActualMm);
