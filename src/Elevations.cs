/*
 * Turns a floor outline plus per-edge wall heights into a single row of elevation rectangles, and
 * into the wall surfaces that trace them. UnfoldOrder fixes the walk around the outline. Walls
 * turns each edge that has a height into a lettered wall with its corner kinds. Plan lays those
 * walls out as rectangles in PDF points. Apply then adds a new drawing and one surface per wall,
 * while Rebuild reuses the floor's existing drawing and walls, matched by edge index, and reports
 * which were kept, added or dropped; both finish with Sketches.Rebuild.
 */
using System.Text.RegularExpressions;

namespace LayoutHelper.Layout;

/// <summary>床の外周から壁の展開図を作る。壁ごとの矩形を外周の順に並べたものが、そのまま立面になる。
/// 床が変わったら、今ある壁を残したまま作り直す（<see cref="Rebuild"/>）。
///
/// 矩形の間は <see cref="GapMm"/> だけ空ける。高さが違えば目で分かる。</summary>
public static class Elevations
{
    /// <summary>
    /// Drawing scale denominator; Plan turns it into millimetres of wall per PDF point.
    /// </summary>
    public const int Scale = 50;

    public const double GapMm = 600;
    public const double MarginPt = 40;
    public const double TitlePt = 30;
    public const double LabelPt = 28;
    public const double CaptionPt = 90;

    /// <summary>外周の辺を、展開図に並べる順に返す。一番上の辺から始め、回る向きを揃える。</summary>
    public static List<int> UnfoldOrder(IReadOnlyList<Pt> floor)
    {
        var n = floor.Count;
        // Fewer than three points make no polygon, so no edges are returned.
        if (n < 3)
        {
            return new List<int>();
        }

        // 左回りかどうかで、たどる向きを変える。
        var ccw = SignedArea(floor) > 0;

        // 最上辺の一番左の辺から始める。
        var start = Enumerable.Range(0, n)
            .OrderByDescending(i => Math.Round((floor[i].Y + floor[(i + 1) % n].Y) / 2, 6))
            .ThenBy(i => (floor[i].X + floor[(i + 1) % n].X) / 2)
            .First();

        // Edge k runs from vertex k to k+1. Stepping backwards on a counter-clockwise outline and
        // forwards on a clockwise one both walk it clockwise: with n = 4 and start = 2,
        // counter-clockwise gives 2, 1, 0, 3. Midpoint Y is rounded so edges at the same height
        // tie and the leftmost one wins.
        return Enumerable.Range(0, n).Select(k => ccw ? Mod(start - k, n) : (start + k) % n).ToList();
    }

    /// <summary>外壁をあぶり出す。長さ・高さが歩く順に乗ったもの。高さのない辺は現れない。
    /// 両端の角の種類もここで決める。</summary>
    public static List<ElevationWall> Walls(IReadOnlyList<Pt> floor, IReadOnlyDictionary<int, double> heights)
    {
        var n = floor.Count;
        var ccw = SignedArea(floor) > 0;
        var walls = new List<ElevationWall>();
        foreach (var edge in UnfoldOrder(floor))
        {
            // Edges without a height get no wall and no letter, so letters stay consecutive:
            // heights on edges 2 and 0 only give A and B.
            if (!heights.TryGetValue(edge, out var height))
            {
                continue;
            }

            // On a counter-clockwise outline the walk runs against the edge direction, so the wall
            // goes from the edge's end vertex back to its start, keeping i then j in walk order.
            var i = ccw ? (edge + 1) % n : edge;
            var j = ccw ? edge : (edge + 1) % n;
            walls.Add(new ElevationWall(edge, Letter(walls.Count), (floor[j] - floor[i]).Length, height, floor[i], floor[j],
                CornerKind(floor, i, heights, ccw), CornerKind(floor, j, heights, ccw)));
        }

        return walls;
    }

    /// <summary>頂点の角を決める。両側の辺のどちらかに高さがなければ見切り、真っ直ぐなら角なし、
    /// そうでなければ曲がる向きで入隅か出隅。</summary>
    private static EdgeKind CornerKind(IReadOnlyList<Pt> floor, int vertex, IReadOnlyDictionary<int, double> heights, bool ccw)
    {
        var n = floor.Count;
        var previous = Mod(vertex - 1, n);
        var next = vertex;
        // Edge vertex−1 ends here and edge vertex starts here; a wall next to a missing wall ends
        // in a trim.
        if (!heights.ContainsKey(previous) || !heights.ContainsKey(next))
        {
            return EdgeKind.Trim;
        }

        var a = floor[vertex] - floor[previous];
        var b = floor[(vertex + 1) % n] - floor[vertex];
        var cross = a.Cross(b);
        var area = a.Length * b.Length;
        // The cross product is compared relative to the product of the side lengths, so a straight
        // joint counts as no corner at any size; a zero-length side also lands here.
        if (area < 1e-9 || Math.Abs(cross) < 1e-9 * area)
        {
            return EdgeKind.None;
        }

        // The turn agrees with the winding at a convex vertex of the floor, which becomes an
        // inside corner; a reflex vertex becomes an outside corner.
        var bulge = ccw ? cross > 0 : cross < 0;
        return bulge ? EdgeKind.InsideCorner : EdgeKind.OutsideCorner;
    }

    /// <summary>立面図を割り付ける。壁を左から順に、間を空けて横一列に並べ、上端を揃える。</summary>
    public static ElevationPage Plan(List<ElevationWall> walls)
    {
        // A PDF point is 1/72 inch, so at 1:50 one point stands for 50 × 25.4 / 72 ≈ 17.64 mm of
        // wall, and the 600 mm gap becomes about 34 pt.
        var pt = Scale * 25.4 / 72;
        var tallest = walls.Count == 0 ? 0 : walls.Max(w => w.HeightMm);
        var gap = GapMm / pt;

        const double dimLine = 188;
        // Y grows upwards and every rectangle hangs from topY, so bottoms stay at or above 188 pt.
        // A tallest wall of 2400 mm gives topY ≈ 188 + 136.1 = 324.1.
        var topY = dimLine + tallest / pt;

        var rects = new List<Pt[]>();
        var x = MarginPt;
        foreach (var wall in walls)
        {
            var w = wall.LengthMm / pt;
            var h = wall.HeightMm / pt;
            // Corners go top-left, top-right, bottom-right, bottom-left; the first two form the
            // top edge used for calibration.
            rects.Add(
            [
                new(x, topY),
                new(x + w, topY),
                new(x + w, topY - h),
                new(x, topY - h),
            ]);
            x += w + gap;
        }

        // x carries one trailing gap after the last wall, which is taken off; with no walls the
        // page is 80 by 228 pt.
        var width = Math.Ceiling(walls.Count == 0 ? 80 : x - gap + MarginPt);
        var height = Math.Ceiling(topY + MarginPt);
        return new(width, height, pt, topY, walls, rects, Scale);
    }

    /// <summary>展開図を図面として加え、壁ごとに面を作る。</summary>
    public static List<LayoutSurfaceItem> Apply(LayoutProject project, LayoutSurfaceItem floor, ElevationPage page,
        byte[] pdfBytes, Guid? layoutMaterialId)
    {
        var drawing = new Drawing { Name = "展開図（" + floor.Name + "）", PdfBytes = pdfBytes };
        if (page.Walls.Count > 0)
        {
            var first = page.Walls[0];
            var top = page.Rects[0];
            // 最初の壁の上辺で縮尺を合わせる。
            drawing.Calibration(0).RefX = new ReferenceDimension(top[0], top[1], first.LengthMm);
        }

        project.Drawings.Add(drawing);

        // New walls take orders after the highest existing one, one each in page order.
        var order = NextOrder(project);
        var walls = new List<LayoutSurfaceItem>();
        for (var i = 0; i < page.Walls.Count; i++)
        {
            walls.Add(NewWall(project, floor, drawing, page, i, layoutMaterialId, order++));
        }

        Sketches.Rebuild(project);
        return walls;
    }

    private static int NextOrder(LayoutProject project) => project.Surfaces.Count == 0 ? 0 : project.Surfaces.Max(s => s.Order) + 1;

    private static LayoutSurfaceItem NewWall(LayoutProject project, LayoutSurfaceItem floor, Drawing drawing,
        ElevationPage page, int i, Guid? layoutMaterialId, int order)
    {
        var wall = page.Walls[i];
        // EdgeKinds follow the rectangle's sides, 0 top, 1 right, 2 bottom, 3 left; only the sides
        // get measured corner kinds.
        var surface = new LayoutSurfaceItem
        {
            StoreyId = floor.StoreyId,
            Part = SurfacePart.Wall,
            Name = floor.Name + " " + wall.Letter + "面",
            Category = floor.Category,
            EdgeKinds = [EdgeKind.None, wall.RightKind, EdgeKind.None, wall.LeftKind],
            Sketch = new Sketch { DrawingId = drawing.Id, PageNumber = 0, Raw = page.Rects[i].ToList() },
            Elevation = new ElevationSource { FloorId = floor.Id, Edge = wall.Edge },
            Order = order,
        };

        // A layer is added only when a material id is given.
        if (layoutMaterialId is { } material)
        {
            surface.Layers.Add(new LayoutLayer { LayoutMaterialId = material });
        }

        project.Surfaces.Add(surface);
        return surface;
    }

    /// <summary>この床から作った壁。</summary>
    public static List<LayoutSurfaceItem> WallsOf(LayoutProject project, LayoutSurfaceItem floor) =>
        project.Surfaces.Where(s => s.Elevation is { } elevation && elevation.FloorId == floor.Id).ToList();

    /// <summary>今ある壁の外形から、辺ごとの高さを読む。</summary>
    public static Dictionary<int, double> CurrentHeights(LayoutProject project, LayoutSurfaceItem floor)
    {
        var heights = new Dictionary<int, double>();
        foreach (var wall in WallsOf(project, floor))
        {
            // Negative edges and outlines under three points are skipped, and the first wall found
            // for an edge wins.
            if (wall.Elevation!.Edge >= 0 && wall.Outline.Count >= 3 && !heights.ContainsKey(wall.Elevation.Edge))
            {
                // The height is the vertical extent of the outline.
                heights[wall.Elevation.Edge] = wall.Outline.Max(p => p.Y) - wall.Outline.Min(p => p.Y);
            }
        }

        return heights;
    }

    /// <summary>床を作り直した。同じ辺の壁は残して描き直し、新しい辺には壁を足し、なくなった辺の壁は外す。</summary>
    public static RebuildResult Rebuild(LayoutProject project, LayoutSurfaceItem floor, ElevationPage page,
        byte[] pdfBytes, Guid? layoutMaterialId)
    {
        var existing = WallsOf(project, floor);
        // 既にある展開図を使い回す。
        var drawing = existing.Select(w => project.Drawing(w.Sketch.DrawingId)).FirstOrDefault(d => d is not null);
        // The first existing wall whose drawing still resolves supplies it; if none does, a new
        // drawing is added.
        if (drawing is null)
        {
            drawing = new Drawing();
            project.Drawings.Add(drawing);
        }

        drawing.Name = "展開図（" + floor.Name + "）";
        drawing.PdfBytes = pdfBytes;
        drawing.Pages.Clear();
        if (page.Walls.Count > 0)
        {
            var first = page.Walls[0];
            var top = page.Rects[0];
            // 最初の壁の上辺で縮尺を合わせる。
            drawing.Calibration(0).RefX = new ReferenceDimension(top[0], top[1], first.LengthMm);
        }

        // TryAdd keeps the first wall per edge; a later duplicate is never updated and so ends up
        // in removed.
        var byEdge = new Dictionary<int, LayoutSurfaceItem>();
        foreach (var wall in existing)
        {
            if (wall.Elevation!.Edge >= 0)
            {
                byEdge.TryAdd(wall.Elevation.Edge, wall);
            }
        }

        // Matches only generated names such as the floor name plus " A面" or " B2面", so walls given
        // other names keep them.
        var baseName = new Regex("^" + Regex.Escape(floor.Name) + " [A-Z][0-9]*面$");
        var updated = new List<LayoutSurfaceItem>();
        var added = new List<LayoutSurfaceItem>();
        var order = NextOrder(project);

        for (var i = 0; i < page.Walls.Count; i++)
        {
            var wall = page.Walls[i];
            var rect = page.Rects[i];
            // Remove both finds and claims the match, so each existing wall is reused at most
            // once.
            if (!byEdge.Remove(wall.Edge, out var existingWall))
            {
                added.Add(NewWall(project, floor, drawing, page, i, layoutMaterialId, order++));
                continue;
            }

            // 開口の手描きを、矩形の動いた分だけ平行移動する。
            var delta = existingWall.Sketch.Raw.Count > 0 && existingWall.Sketch.DrawingId == drawing.Id
                ? rect[0] - existingWall.Sketch.Raw[0]
                : new Pt(0, 0);
            // Only sketches on this drawing are shifted, and the delta is zero when the old wall
            // sketch was empty or on another drawing. A top-left moving from (40, 300) to (74,
            // 300) shifts each hole by (34, 0).
            foreach (var hole in existingWall.Holes.Where(h => !h.Sketch.IsEmpty && h.Sketch.DrawingId == drawing.Id))
            {
                hole.Sketch.Raw = hole.Sketch.Raw.Select(p => p + delta).ToList();
            }
            existingWall.Sketch = new Sketch { DrawingId = drawing.Id, PageNumber = 0, Raw = rect.ToList() };
            // With the outline emptied, CurrentHeights skips this wall, since it needs at least
            // three outline points.
            existingWall.Outline = [];

            // 左右の角は測って決め直す。上下はそのまま。
            var start = existingWall.EdgeKinds.ElementAtOrDefault(0);
            var end = existingWall.EdgeKinds.ElementAtOrDefault(2);
            // ElementAtOrDefault gives the default kind when the old list is shorter.
            existingWall.EdgeKinds = [start, wall.RightKind, end, wall.LeftKind];
            if (baseName.IsMatch(existingWall.Name))
            {
                existingWall.Name = floor.Name + " " + wall.Letter + "面";
            }

            // The wall follows the floor's current storey.
            existingWall.StoreyId = floor.StoreyId;
            updated.Add(existingWall);
        }

        // This holds walls whose edge is gone, duplicate walls and walls with a negative edge.
        var removed = existing.Where(w => !updated.Contains(w)).ToList();
        foreach (var wall in removed)
        {
            project.Surfaces.Remove(wall);
        }

        Sketches.Rebuild(project);
        return new(updated, added, removed);
    }

    private static double SignedArea(IReadOnlyList<Pt> polygon)
    {
        var sum = 0.0;
        for (var i = 0; i < polygon.Count; i++)
        {
            // Shoelace sum, positive for a counter-clockwise outline: the unit square (0,0),
            // (1,0), (1,1), (0,1) gives 2 / 2 = 1.
            sum += polygon[i].Cross(polygon[(i + 1) % polygon.Count]);
        }

        return sum / 2;
    }

    /// <summary>
    /// Keeps the result in 0..n−1 for negative a: Mod(−1, 4) = 3.
    /// </summary>
    private static int Mod(int a, int n) => ((a % n) + n) % n;

    /// <summary>
    /// Past Z the letters repeat with a number: 25 → Z, 26 → A2, 27 → B2, 52 → A3.
    /// </summary>
    public static string Letter(int index) => index < 26 ? ((char)('A' + index)).ToString() : $"{(char)('A' + index % 26)}{index / 26 + 1}";

    /// <param name="Updated">残して描き直した壁。</param>
    /// <param name="Added">新しく足した壁。</param>
    /// <param name="Removed">外した壁。図面は残す。</param>
    public sealed record RebuildResult(List<LayoutSurfaceItem> Updated, List<LayoutSurfaceItem> Added, List<LayoutSurfaceItem> Removed);
}
