/*
 * Collects snap targets from a surface's outline, holes and layout joints, then picks a snap point
 * by priority: corners, then intersections, then points on a line. HandleAngle rounds a handle's
 * direction to 1° or 15° steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LayoutHelper.Layout;

/// <summary>描く・動かすときの吸着判定に使う線分。</summary>
public readonly record struct SnapSegment(Pt A, Pt B);

/// <summary>吸着した点と、吸着の種類の名前（線上 ・ 交点 ・ 頂点）。</summary>
public readonly record struct SnapHit(Pt Point, string Kind);

/// <summary>点の吸着。</summary>
public static class BaseSnap
{
    /// <summary>吸着対象の並び＝輪郭・孔・レイアウトの継ぎ目の線分と、輪郭・孔の頂点。</summary>
    public static (List<SnapSegment> Segments, List<Pt> Corners) Targets(LayoutSurfaceItem surface, IEnumerable<LayoutResult> layouts)
    {
        var segments = new List<SnapSegment>();
        var corners = new List<Pt>();
        void Polygon(IReadOnlyList<Pt> points)
        {
            if (points.Count < 2) return;
            // The modulo closes each polygon by joining its last point back to its first.
            for (int i = 0; i < points.Count; i++) segments.Add(new(points[i], points[(i + 1) % points.Count]));
            // Only outline and hole vertices become corners; joint endpoints do not.
            corners.AddRange(points);
        }
        Polygon(surface.Outline);
        foreach (var hole in surface.Holes) Polygon(hole.Outline);
        foreach (var l in layouts) foreach (var line in l.Joints) segments.Add(new(line.From, line.To)); // 継ぎ目＝タイルの辺（線上に吸着できる）
        return (segments, corners);
    }

    /// <summary>点 <paramref name="p"/> を吸着する。近さは <paramref name="tolerance"/>（mm）。
    /// 優先順位は 頂点 → 交点 → 線上。頂点の中では最も近いもの、交点と線上は判定距離が最も近いものを取る。近くに無ければ null。</summary>
    public static SnapHit? Snap(Pt p, double tolerance, IReadOnlyList<SnapSegment> segments, IReadOnlyList<Pt> corners)
    {
        SnapHit? best = null; var bestDistance = double.MaxValue;
        void Consider(Pt at, string kind)
        {
            var d = (at - p).Length;
            // The strict comparison keeps the first of several equally near candidates.
            if (d > tolerance || d >= bestDistance) return;
            best = new(at, kind); bestDistance = d;
        }
        foreach (var c in corners) Consider(c, "頂点");
        // Any corner within tolerance wins, even if a line lies closer.
        if (best is not null) return best;
        // Only segments within tolerance take part, so intersections are searched among nearby
        // lines only, with each pair checked once.
        var nearby = segments.Where(s => Geo.DistanceToSegment(p, s.A, s.B) <= tolerance).ToList();
        for (int i = 0; i < nearby.Count; i++)
            for (int j = i + 1; j < nearby.Count; j++)
                if (Geo.SegmentIntersectionParam(nearby[i].A, nearby[i].B, nearby[j].A, nearby[j].B) is double t)
                    Consider(nearby[i].A + (nearby[i].B - nearby[i].A) * t, "交点");
        if (best is not null) return best;
        foreach (var s in nearby) Consider(Geo.ClosestOnSegment(p, s.A, s.B), "線上");
        return best;
    }

    /// <summary>基準点から見た <paramref name="handle"/> の向きの角度を整える。
    /// 通常は1°、<paramref name="coarse"/> がオンなら15°刻みに丸める。結果は <c>[0, 360)</c> の度。</summary>
    public static double HandleAngle(Pt basePoint, Pt handle, bool coarse)
    {
        var step = coarse ? 15.0 : 1.0;
        var angle = Math.Round(Geo.AngleDeg(basePoint, handle) / step) * step;
        angle %= 360d; if (angle < 0) angle += 360d;
        // With 15° steps, 353° rounds to 360, which the modulo turns into 0; with 1° steps, -0.3°
        // rounds to -0, which compares equal to 0 and is returned as plain 0.
        if (angle == 360d || angle == 0d) return 0d; // -0 も 0 に
        return angle;
    }
}
