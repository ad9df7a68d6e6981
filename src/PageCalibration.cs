namespace LayoutHelper.Layout;

/// <summary>Kalibrace jedné stránky výkresu: natočení soustavy a referenční rozměry, ze kterých
/// se odvozuje převod PDF bodů na milimetry (<see cref="ToMm"/>) a zpět (<see cref="FromMm"/>).
///
/// Převod se počítá v <b>pootočené</b> soustavě (<see cref="Rotate"/>), ve které je stránka
/// srovnaná podle zvolené vodorovné čáry.</summary>
public sealed class PageCalibration
{
    // ---- natočení ----
    public double RotationRad { get; set; }   // o kolik je pootočená soustava vůči PDF

    /// <summary>Body, podle kterých bylo natočení stanoveno (<see cref="SetHorizontalBy"/>).</summary>
    public Pt? SkewA { get; set; }
    public Pt? SkewB { get; set; }
    public ReferenceDimension? RefX { get; set; }       // reference ve směru x (kalibrují osu x)
    public ReferenceDimension? RefY { get; set; }       // reference ve směru y (kalibrují osu y)
    public Pt? Origin { get; set; }                        // počátek v PDF bodech

    /// <summary>Je na stránce nějaká reference?</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool IsCalibrated => RefX != null || RefY != null;

    /// <summary>Počátek v milimetrech — známý jen se stanoveným počátkem a kalibrovanou stránkou.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public Pt? OriginMm => Origin is { } o ? ToMm(o) : null;

    /// <summary>Nastaví natočení tak, aby čára <paramref name="a"/>→<paramref name="b"/> byla
    /// v pootočené soustavě vodorovná.</summary>
    public void SetHorizontalBy(Pt a, Pt b)
    {
        SkewA = a;
        SkewB = b;
        // Úhel se drží v rozsahu (−π/2, π/2], aby stejná čára v obou směrech dala stejné natočení.
        RotationRad = -Math.Atan2(b.Y - a.Y, b.X - a.X);
        // Normalises the angle so a line drawn right to left gives the same rotation as left to
        // right. Atan2 gives π, negated to −π, then +π yields 0.
        if (RotationRad > Math.PI / 2) RotationRad -= Math.PI; else if (RotationRad <= -Math.PI / 2) RotationRad += Math.PI;
    }

    /// <summary>
    /// Zero rotation makes Rotate and RotateBack identity transforms.
    /// </summary>
    public void ClearSkew() { RotationRad = 0; SkewA = null; SkewB = null; }

    // ---- odvození ----
    [System.Text.Json.Serialization.JsonIgnore]
    public double RotationDeg => RotationRad * 180 / Math.PI;

    /// <summary>Převede surový bod do pootočené soustavy.</summary>
    public Pt Rotate(Pt p)
    {
        double ca = Math.Cos(RotationRad), sa = Math.Sin(RotationRad);
        return new Pt(p.X * ca - p.Y * sa, p.X * sa + p.Y * ca);
    }

    /// <summary>Zpětná rotace (o −θ), kterou se z poloh v pootočené soustavě vrací ty surové.</summary>
    public Pt RotateBack(Pt p)
    {
        double ca = Math.Cos(-RotationRad), sa = Math.Sin(-RotationRad);
        return new Pt(p.X * ca - p.Y * sa, p.X * sa + p.Y * ca);
    }

    /// <summary>Milimetry na jeden PDF bod na dané ose. Chybí-li reference této osy, použije se
    /// reference osy druhé.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public double? MmPerPointX => Derive(RefX, CalibrationAxis.X) ?? Derive(RefY, CalibrationAxis.Y);
    [System.Text.Json.Serialization.JsonIgnore]
    public double? MmPerPointY => Derive(RefY, CalibrationAxis.Y) ?? Derive(RefX, CalibrationAxis.X);

    double? Derive(ReferenceDimension? reference, CalibrationAxis axis)
    {
        if (reference == null) return null;
        Pt a = Rotate(reference.A), b = Rotate(reference.B);
        double span = Math.Abs(axis == CalibrationAxis.X ? b.X - a.X : b.Y - a.Y);
        // A reference lying across the axis has near-zero span along it. Its full length is used
        // instead, so the scale still derives.
        if (span < 1e-6) span = Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
        // A zero-length reference (A equals B) gives no scale rather than dividing by zero.
        if (span < 1e-6) return null;
        return reference.ActualMm / span;
    }

    public Pt? ToMm(Pt raw)
    {
        // Both axis scales are needed. This is null only when neither reference yields a usable
        // span.
        if (MmPerPointX is not { } sx || MmPerPointY is not { } sy) return null;
        Pt p = Rotate(raw);
        // PDF y grows upward, and so does millimetre y.
        return new Pt(p.X * sx, p.Y * sy);
    }

    public Pt? FromMm(Pt mm)
    {
        if (MmPerPointX is not { } sx || MmPerPointY is not { } sy) return null;
        // Guards the divisions below. A reference with ActualMm 0 gives a scale of 0.
        if (Math.Abs(sx) < 1e-12 || Math.Abs(sy) < 1e-12) return null;
        // Exact inverse of ToMm: undo the scale first, then rotate back.
        return RotateBack(new Pt(mm.X / sx, mm.Y / sy));
    }

    /// <summary>Vzdálenost dvou bodů v milimetrech.</summary>
    public double? DistanceMm(Pt rawA, Pt rawB)
    {
        if (ToMm(rawA) is not { } a || ToMm(rawB) is not { } b) return null;
        // Computed in millimetres after rotation, so the result does not depend on page skew.
        return a.DistanceTo(b);
    }

    /// <summary>Měřítko 1:N na dané ose, pokud stránka kalibrovaná je.</summary>
    public double? ScaleDenominator(CalibrationAxis axis)
    {
        double? mm = axis == CalibrationAxis.X ? MmPerPointX : MmPerPointY;
        // 0.3527… is 25.4/72, the millimetres in one PDF point. A scale of 35.2777 mm per point
        // gives 100, meaning 1:100.
        return mm == null ? null : mm.Value / 0.35277777777777777;
    }
}
