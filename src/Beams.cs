/*
 * Turns a two-point line drawn on a drawing page into a beam with generated faces, and feeds each
 * beam back into ceilings and walls as cut-outs for surface calculation. Create converts the raw
 * points to millimetres through Line, finds the ceiling the line sits on, decides whether the beam
 * is free-standing, adds the beam and calls Rebuild. Rebuild regenerates the bottom and side faces
 * of every beam in the project. The bottom outline is the footprint band clipped to the ceiling,
 * and the side length is that outline projected onto the line direction, so stored face outlines
 * change only when Rebuild runs. Cuts and EngineSurface recompute bottoms on each call and attach
 * them as holes, either to the ceiling or as depth-high rectangles on walls whose floor edge a
 * beam touches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LayoutHelper.Layout;

/// <summary>
/// 梁型の生成と、天井／壁への反映。
///
/// 梁型は図面上の線から作る:
///   下面 … 線に沿った 幅 の帯。天井があればその中へ切り取る
///   側面 … 下面の長さ × 深さ の矩形（独立梁なら側面を 2 つ）
///
/// 天井・壁には梁型の形をくり抜きとして当てる（面の計算用）。
/// </summary>
public static class Beams
{
    public const double DefaultWidthMm = 400;
    public const double DefaultDepthMm = 300;
    /// <summary>
    /// With the default 400 mm width, each sampled point must be more than 200 + 200 = 400 mm from
    /// the ceiling boundary for the beam to count as free.
    /// </summary>
    public const double FreeClearanceMm = 200;   // 天井の縁から幅の半分に加えてこれ以上離れていれば独立梁
    /// <summary>
    /// The pick-up strip spans this distance on both sides of the floor edge, 120 mm wide in total.
    /// </summary>
    public const double WallTouchMm = 60;        // 壁の辺から梁を拾う幅（片側）
    /// <summary>
    /// Used only as a fallback in FindCeiling, when no ceiling contains the midpoint.
    /// </summary>
    public const double CeilingReachMm = 500;    // 線の中点から天井を探す距離

    public static BeamItem? Beam(LayoutProject project, Guid id) => project.Beams.FirstOrDefault(b => b.Id == id);

    /// <summary>
    /// Null when the surface carries no beam reference or the referenced beam no longer exists.
    /// </summary>
    public static BeamItem? BeamOf(LayoutProject project, LayoutSurfaceItem surface) => surface.Beam is { } r ? Beam(project, r.BeamId) : null;

    /// <summary>梁型に紐づく面（役割順）</summary>
    public static List<LayoutSurfaceItem> FacesOf(LayoutProject project, BeamItem beam) => project.Surfaces
        .Where(s => s.Beam is { } r && r.BeamId == beam.Id).OrderBy(s => s.Beam!.Role).ToList();

    /// <summary>線の両端（mm）</summary>
    public static (Pt A, Pt B)? Line(LayoutProject project, BeamItem beam)
    {
        // Only the first and last converted readings are used, so any points in between are
        // ignored.
        if (beam.Sketch.Raw.Count < 2) return null;
        var readings = Sketches.ToMm(project.Drawing(beam.Sketch.DrawingId), beam.Sketch);
        return readings is not { Count: >= 2 } ? null : (readings[0], readings[^1]);
    }

    /// <summary>線の 25/50/75% の点がすべて天井の縁から 幅/2＋200 より離れていれば独立梁</summary>
    public static bool GuessFree(IReadOnlyList<Pt> ceiling, Pt a, Pt b, double widthMm)
    {
        // A degenerate ceiling or a zero-length line makes the beam attached rather than free.
        if (ceiling.Count < 3 || a.DistanceTo(b) < 1e-6) return false;
        double max = widthMm / 2 + FreeClearanceMm;
        // Only three interior points are sampled; the line ends themselves are never checked.
        foreach (var f in new[] { 0.25, 0.5, 0.75 })
            if (Geo.DistanceToBoundary(ceiling, a + (b - a) * f) <= max) return false;
        return true;
    }

    /// <summary>線に沿った 幅 の矩形。独立梁なら線を中心に、そうでなければ天井側へ</summary>
    public static List<Pt> Footprint(Pt a, Pt b, double widthMm, bool free, IReadOnlyList<Pt>? ceiling)
    {
        // For a free beam the band is centred on the line at plus and minus half the width.
        Pt along = (b - a).Normalized(), side = along.Perp();
        Pt o; Pt d;
        if (free) { o = side * (-widthMm / 2); d = side * (widthMm / 2); }
        else
        {
            Pt m = (a + b) / 2;
            // Offsets the midpoint half a width to each side and extends the band toward the side
            // nearer the ceiling; ties, or a missing ceiling, choose the positive side.
            bool plus = ceiling == null || ceiling.Count < 3 || Geo.DistanceToPolygon(ceiling, m + side * (widthMm / 2)) <= Geo.DistanceToPolygon(ceiling, m - side * (widthMm / 2));
            o = new Pt(0, 0); d = side * (plus ? widthMm : -widthMm);
        }
        return Geo.Normalize(new[] { a + o, b + o, b + d, a + d });
    }

    /// <summary>梁の下面。天井があればその中へ切り取る</summary>
    public static List<Pt> BottomOutline(LayoutProject project, BeamItem beam)
    {
        // With no usable line the bottom is empty, which later yields a side length of 0 and empty
        // side outlines.
        if (Line(project, beam) is not var (a, b)) return new();
        var ceiling = CeilingOf(project, beam)?.Outline;
        var band = Footprint(a, b, beam.WidthMm, beam.Free, ceiling);
        if (ceiling == null || ceiling.Count < 3) return band;
        // Clean drops the near-duplicate vertices that clipping can produce.
        var visible = Clean(Geo.ClipByConvex(ceiling, band));
        // An overlap under 1 mm² counts as none, so a beam outside its ceiling gets an empty
        // bottom.
        return Math.Abs(Geo.PolygonArea(visible)) < 1 ? new() : visible;
    }

    /// <summary>下面を線の方向へ投影した長さ（線の長さではない）</summary>
    public static double SideLength(LayoutProject project, BeamItem beam, IReadOnlyList<Pt> bottom)
    {
        if (bottom.Count < 3 || Line(project, beam) is not var (a, b)) return 0;
        var u = (b - a).Normalized();
        // Each vertex is projected onto the unit line direction. For a line from (0,0) to (5000,0)
        // whose bottom is clipped to x 1000..4000, the span is 3000.
        var t = bottom.Select(p => p.Dot(u)).ToList();
        return t.Max() - t.Min();
    }

    /// <summary>
    /// Returns the surface only when the stored id still resolves to a surface whose part is
    /// Ceiling.
    /// </summary>
    public static LayoutSurfaceItem? CeilingOf(LayoutProject project, BeamItem beam) =>
        beam.CeilingId is { } id && project.Surface(id) is { Part: SurfacePart.Ceiling } s ? s : null;

    /// <summary>線がのっている天井を探す（線の位置だけが根拠。名前は使わない）</summary>
    public static LayoutSurfaceItem? FindCeiling(LayoutProject project, Guid storeyId, Sketch sketch, Pt a, Pt b)
    {
        Pt mid = (a + b) / 2;
        // Candidates are restricted to ceilings on the same storey and the same drawing page;
        // SamePage rejects empty sketches.
        var same = project.Surfaces.Where(s => s.Part == SurfacePart.Ceiling && s.StoreyId == storeyId
            && s.Outline.Count >= 3 && SamePage(s.Sketch, sketch)).ToList();
        // Among ceilings containing the midpoint, the smallest area wins, which selects the
        // innermost ceiling when ceilings are nested.
        return same.Where(s => Geo.Contains(s.Outline, mid)).OrderBy(s => Math.Abs(Geo.PolygonArea(s.Outline))).FirstOrDefault()
            ?? same.Select(s => (s, dist: Geo.DistanceToPolygon(s.Outline, mid))).Where(x => x.dist <= CeilingReachMm).OrderBy(x => x.dist).Select(x => x.s).FirstOrDefault();
    }

    public static string NextName(LayoutProject project, Guid storeyId)
    {
        var used = project.Beams.Where(b => b.StoreyId == storeyId).Select(b => b.Name).ToHashSet();
        // Counting starts at the storey's beam count plus one and skips names already taken. With
        // G1 and G3 present, n starts at 3, which is taken, so the result is G4.
        int n = project.Beams.Count(b => b.StoreyId == storeyId) + 1;
        while (used.Contains($"G{n}")) n++;
        return $"G{n}";
    }

    /// <summary>線から梁型を作る。のっている天井を探して独立梁かを決め、面を組む。
    /// 面の板の種類は天井から写す</summary>
    public static BeamItem Create(LayoutProject project, Guid storeyId, Guid drawingId, int page, Pt rawA, Pt rawB, double widthMm, double depthMm)
    {
        var beam = new BeamItem { StoreyId = storeyId, Name = NextName(project, storeyId), Sketch = new Sketch { DrawingId = drawingId, PageNumber = page, Raw = new List<Pt> { rawA, rawB } }, WidthMm = widthMm, DepthMm = depthMm };
        // Callers receive null here despite the non-nullable return type.
        if (Line(project, beam) is not var (a, b)) return null!;   // 方向 0 は作れない
        var ceiling = FindCeiling(project, storeyId, beam.Sketch, a, b);
        beam.CeilingId = ceiling?.Id;
        // A beam is free only when a ceiling was found and every sampled point clears it.
        beam.Free = ceiling != null && GuessFree(ceiling.Outline, a, b, widthMm);
        project.Beams.Add(beam);
        // Rebuild regenerates faces for every beam, not just this one.
        Rebuild(project);
        // 板の種類は天井から写す
        if (ceiling != null)
            foreach (var f in FacesOf(project, beam))
                f.Layers = ceiling.Layers.Select(l => new LayoutLayer { LayoutMaterialId = l.LayoutMaterialId }).ToList();
        return beam;
    }

    /// <summary>梁型を消して、その面も消す</summary>
    public static void Remove(LayoutProject project, BeamItem beam)
    {
        // Faces are removed before the beam; Rebuild would also drop them later as orphans.
        project.Surfaces.RemoveAll(s => s.Beam is { } r && r.BeamId == beam.Id);
        project.Beams.Remove(beam);
    }

    /// <summary>梁型から面を組み直す。既存の面の板(層)は残す。
    /// 側面の矩形は 下面の長さ × 深さ</summary>
    public static void Rebuild(LayoutProject project)
    {
        var live = project.Beams.Select(b => b.Id).ToHashSet();
        // Drops faces whose beam no longer exists.
        project.Surfaces.RemoveAll(s => s.Beam is { } r && !live.Contains(r.BeamId));
        // New faces get order values after the current maximum, so they sort after all existing
        // surfaces.
        int order = project.Surfaces.Count == 0 ? 0 : project.Surfaces.Max(s => s.Order) + 1;

        foreach (var beam in project.Beams)
        {
            // Clears a dangling ceiling reference; CeilingOf additionally checks that the surface
            // is a ceiling.
            if (beam.CeilingId is { } cid && project.Surface(cid) == null) beam.CeilingId = null;
            // This expects at most one face per role per beam, because ToDictionary throws on a
            // duplicate key.
            var existing = FacesOf(project, beam).ToDictionary(f => f.Beam!.Role);

            var roles = beam.Free ? new[] { BeamFaceRole.Bottom, BeamFaceRole.Side, BeamFaceRole.Side2 }
                                  : new[] { BeamFaceRole.Bottom, BeamFaceRole.Side };
            // When a beam changes from free to attached, its Side2 face is removed.
            foreach (var role in existing.Keys.Except(roles).ToList()) { project.Surfaces.Remove(existing[role]); existing.Remove(role); }

            var bottom = BottomOutline(project, beam);
            double sideLength = SideLength(project, beam, bottom);
            var ceiling = CeilingOf(project, beam);

            foreach (var role in roles)
            {
                if (!existing.TryGetValue(role, out var s))
                {
                    s = new LayoutSurfaceItem
                    {
                        Beam = new BeamFaceSource { BeamId = beam.Id, Role = role }, Order = order++,
                        Layers = role == BeamFaceRole.Side2 && existing.TryGetValue(BeamFaceRole.Side, out var first) ? first.Layers.Select(l => new LayoutLayer { LayoutMaterialId = l.LayoutMaterialId }).ToList() : new(),
                    };
                    project.Surfaces.Add(s);
                    existing[role] = s;
                }
                // Geometry, name and part are overwritten on every rebuild, while the existing
                // layers are kept; the category is copied only when a ceiling exists.
                s.StoreyId = beam.StoreyId;
                s.Part = SurfacePart.Beam;
                s.Name = FaceName(beam, role);
                if (ceiling != null) s.Category = ceiling.Category;

                if (role == BeamFaceRole.Bottom)
                {
                    // The bottom in millimetres is mapped back to raw drawing points. If the
                    // mapping is missing, or any point fails to map, the face gets an empty
                    // sketch.
                    var back = Openings.ToRaw(project, beam.Sketch);
                    var pts = back == null ? null : bottom.Select(back).ToList();
                    s.Sketch = pts != null && pts.Count >= 3 && pts.All(p => p != null)
                        ? new Sketch { DrawingId = beam.Sketch.DrawingId, PageNumber = beam.Sketch.PageNumber, Raw = pts.Select(p => p!.Value).ToList() }
                        : new();
                    s.Outline = bottom;
                }
                else
                {
                    s.Sketch = new();   // 側面は図面に描かない
                    // The side face is a rectangle in its own local coordinates, for example 3000
                    // × 300 for the traced bottom above with a depth of 300.
                    s.Outline = sideLength <= 0 || beam.DepthMm <= 0 ? new()
                        : new List<Pt> { new(0, 0), new(sideLength, 0), new(sideLength, beam.DepthMm), new(0, beam.DepthMm) };
                }
                s.SyncEdges();
            }
        }
    }

    public static string FaceName(BeamItem beam, BeamFaceRole role) => role switch
    {
        BeamFaceRole.Bottom => beam.Name + " 下面",
        BeamFaceRole.Side   => beam.Free ? beam.Name + " 側面1" : beam.Name + " 側面",
        _                   => beam.Name + " 側面2",
    };

    // ---- 天井・壁へ反映 ----

    /// <summary>
    /// 天井・壁に当てるくり抜き。
    ///   天井 … その天井にのっている梁型の下面
    ///   壁   … 床の辺に触れる梁型の下面の範囲を、壁の上端から深さぶん
    /// </summary>
    public static List<LayoutHole> Cuts(LayoutProject project, LayoutSurfaceItem item)
    {
        var cuts = new List<LayoutHole>();
        // Without beams or a real outline the surface gets no cut-outs.
        if (project.Beams.Count == 0 || item.Outline.Count < 3) return cuts;

        if (item.Part == SurfacePart.Ceiling)
            foreach (var b in project.Beams.Where(b => b.CeilingId is { } c && c == item.Id))
            {
                var bottom = BottomOutline(project, b);
                if (bottom is { Count: >= 3 }) cuts.Add(new LayoutHole { Name = "梁型 " + b.Name, Outline = bottom });
            }
        else
        {
            var link = item.Elevation;
            // A wall needs an elevation link to a floor surface, with an edge index inside that
            // floor's outline.
            if (link == null || link.Edge < 0 || project.Surface(link.FloorId) is not { } floor) return cuts;
            int n = floor.Outline.Count;
            if (n < 3 || link.Edge >= n) return cuts;
            // Left and right are swapped according to the floor's winding, so along-edge positions
            // are measured from a consistent end.
            bool ccw = SignedArea(floor.Outline) > 0;
            var left = floor.Outline[ccw ? (link.Edge + 1) % n : link.Edge];
            var right = floor.Outline[ccw ? link.Edge : (link.Edge + 1) % n];
            double len = left.DistanceTo(right);
            if (len < 1e-6) return cuts;
            Pt across = (right - left) / len, normal = across.Perp();
            var of = new List<Pt> { left - normal * WallTouchMm, right - normal * WallTouchMm, right + normal * WallTouchMm, left + normal * WallTouchMm };
            // The wall outline's smallest X is taken as the floor-edge start, and its largest Y as
            // the wall top.
            double xBase = item.Outline.Min(p => p.X), yTop = item.Outline.Max(p => p.Y);

            // Wall cuts match beams by storey and drawing page, regardless of which ceiling each
            // beam belongs to.
            foreach (var b in project.Beams.Where(b => b.StoreyId == item.StoreyId && SamePage(b.Sketch, floor.Sketch)))
            {
                if (b.DepthMm <= 0) continue;
                var bottom = BottomOutline(project, b);
                if (bottom is not { Count: >= 3 }) continue;
                var visible = Geo.ClipByConvex(bottom, of);
                if (visible.Count < 3 || Math.Abs(Geo.PolygonArea(visible)) < 1) continue;
                // Overlap is measured along the edge from left and clamped to 0..len. For a 4000
                // mm edge and an overlap spanning 3500..4200, the result is 3500..4000; with a 300
                // mm depth the hole covers xBase+3500..xBase+4000 and yTop-300..yTop.
                double from = Math.Max(0, visible.Min(p => (p - left).Dot(across)));
                double to = Math.Min(len, visible.Max(p => (p - left).Dot(across)));
                // Overlaps under 1 mm are skipped.
                if (to - from < 1) continue;
                cuts.Add(new LayoutHole
                {
                    Name = "梁型 " + b.Name,
                    Outline = new List<Pt> { new(xBase + from, yTop - b.DepthMm), new(xBase + to, yTop - b.DepthMm), new(xBase + to, yTop), new(xBase + from, yTop) },
                });
            }
        }
        return cuts;
    }

    /// <summary>計算に渡す面（くり抜きを開口へ載せたもの）</summary>
    public static LayoutSurface EngineSurface(LayoutProject project, LayoutSurfaceItem item)
    {
        var surface = item.ToSurface();
        // Cuts are recomputed on each call and added to the surface returned by ToSurface.
        surface.Holes.AddRange(Cuts(project, item));
        return surface;
    }

    private static double SignedArea(IReadOnlyList<Pt> polygon)
    {
        double sum = 0;
        // Shoelace formula: half the sum of the cross products of consecutive vertices, wrapping
        // from the last vertex to the first.
        for (int i = 0; i < polygon.Count; i++) sum += polygon[i].Cross(polygon[(i + 1) % polygon.Count]);
        return sum / 2;
    }

    private static bool SamePage(Sketch a, Sketch b) =>
        !a.IsEmpty && !b.IsEmpty && a.DrawingId == b.DrawingId && a.PageNumber == b.PageNumber;

    /// <summary>続けて重なる点と、始点に重なる終点を除く</summary>
    private static List<Pt> Clean(List<Pt> polygon)
    {
        var result = new List<Pt>();
        foreach (var p in polygon)
        {
            // A 0.01 mm tolerance decides whether consecutive points coincide.
            if (result.Count == 0 || result[^1].DistanceTo(p) > 0.01) result.Add(p);
        }
        // Drops a closing point that repeats the start, leaving an open ring of vertices.
        if (result.Count > 1 && result[0].DistanceTo(result[^1]) <= 0.01) result.RemoveAt(result.Count - 1);
        return result;
    }
}
