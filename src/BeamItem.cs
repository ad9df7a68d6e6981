/*
 * Plain data classes: BeamFaceSource pairs a beam id with a face role, and BeamItem records a beam
 * drawing's storey, optional ceiling, width and depth in millimetres, memo and sketch, with each
 * new item getting a fresh Guid.
 */
using System;

namespace LayoutHelper.Layout;

public sealed class BeamFaceSource { public Guid BeamId { get; set; } public BeamFaceRole Role { get; set; } }

/// <summary>梁図面。階（と配置先の天井）に属す図面。</summary>
public sealed class BeamItem
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = "";
    /// <summary>いずれかの階に属す。</summary>
    public Guid StoreyId { get; set; }
    /// <summary>天井の上に置かれた梁（省略時は床の梁）。</summary>
    public Guid? CeilingId { get; set; }
    /// <summary>梁の幅（mm）。</summary>
    public double WidthMm { get; set; } = Beams.DefaultWidthMm;
    /// <summary>梁の高さ（mm）。</summary>
    public double DepthMm { get; set; } = Beams.DefaultDepthMm;
    public bool Free { get; set; } = false;
    public string Memo { get; set; } = "";
    public Sketch Sketch { get; set; } = new();
}
