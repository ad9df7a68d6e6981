/*
 * Snaps a grid origin that lies outside an outline onto a lattice node spanned by a and b that
 * lies inside it, preferring the node nearest the outline's bounding-box minimum corner.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LayoutHelper.Layout;

/// <summary>割り付け格子の原点を補正する。
/// 選んだ位置が輪郭の外にあるとき、輪郭の内側（または輪郭線のすぐ近く）にある格子の格点に寄せる。</summary>
public static class GridLattice
{
    /// <summary><paramref name="origin"/> を、輪郭の外接矩形の最小隅に最も近い、輪郭の内側の格点に寄せる。
    /// 選んだ位置が輪郭の内側なら寄せない。内側の格点が見つからなければそのまま返す。</summary>
    public static Pt NodeInside(Pt origin, Pt a, Pt b, IReadOnlyList<Pt> outline)
    {
        // Points within 0.5 of the boundary count as inside, so nodes lying on an edge are kept.
        bool Inside(Pt p) => outline.Count >= 3 && (Geo.Contains(outline, p) || Geo.DistanceToBoundary(outline, p) < 0.5);
        if (outline.Count < 3 || Inside(origin)) return origin;
        var det = a.Cross(b);
        // A near-zero cross product means a and b are parallel or zero and span no lattice, so the
        // origin is left unchanged.
        if (Math.Abs(det) < 1e-9) return origin;
        var corner = new Pt(outline.Min(p => p.X), outline.Min(p => p.Y));
        var rel = corner - origin;
        // Because a×a is 0, crossing rel with a isolates b's coefficient: a×rel = bi·(a×b).
        var bi = (int)Math.Round(a.Cross(rel) / det);
        // The remainder is projected onto a to estimate a's index, which is exact only when a is
        // perpendicular to b; the search below corrects for this.
        var ai = (int)Math.Round((rel - b * bi).Dot(a) / a.Dot(a));
        // The search window around the estimate doubles through 2, 4, 8, 16, 32 and 64, and the
        // first window holding any inside node returns its node nearest the corner.
        for (int span = 2; span <= 64; span *= 2)
        {
            (Pt At, double Distance)? best = null;
            for (var i = bi - span; i <= bi + span; i++)
                for (var j = ai - span; j <= ai + span; j++)
                {
                    var node = origin + a * j + b * i;
                    var d = (node - corner).Length;
                    if ((best is null || d < best.Value.Distance) && Inside(node)) best = (node, d);
                }
            if (best is { } found) return found.At;
        }
        return origin;
    }
}
