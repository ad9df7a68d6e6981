/*
 * Static 2D geometry helpers on Pt values: projection and distance to segments, line and segment
 * intersection, convex clipping, polygon area, centroid, overlap and containment, and polyline
 * measuring, walking, offsetting and trimming. A polygon is a vertex list that closes from its
 * last vertex back to the first through index (i + 1) % Count, while a polyline stays open.
 * Point-in-polygon tests all go through Contains, which treats points within Tolerance of an edge
 * as inside, so PolygonsOverlap, PolylineOutside, DistanceToPolygon and InwardFrom share that
 * boundary band. Nothing is stored between calls apart from the Tolerance constant.
 */
namespace LayoutHelper.Layout;

/// <summary>Плоская геометрия на точках Pt.</summary>
public static class Geo
{
    /// <summary>Допуск на касание, мм.</summary>
    public const double Tolerance = 0.05;

    public static double DistanceToSegment(Pt p, Pt a, Pt b) => (p - ClosestOnSegment(p, a, b)).Length;

    /// <summary>
    /// Projects p onto ab with t = (p − a)·ab / |ab|², clamped to [0, 1]; e.g. a = (0,0), b =
    /// (10,0), p = (15,3) gives t = 1.5, clamped to 1, so the result is b.
    /// </summary>
    public static Pt ClosestOnSegment(Pt p, Pt a, Pt b)
    {
        var ab = b - a;
        double t2 = ab.Dot(ab);
        // A segment whose squared length is under 1e-12 is treated as the point a, which avoids
        // dividing by zero.
        if (t2 < 1e-12) return a;
        double t = Math.Clamp((p - a).Dot(ab) / t2, 0, 1);
        return a + ab * t;
    }

    /// <summary>Параметр t∈[0,1] ближайшей к p точки отрезка ab.</summary>
    public static double ParameterOnSegment(Pt p, Pt a, Pt b)
    {
        var ab = b - a;
        double t2 = ab.Dot(ab);
        // Returns 0 for a degenerate segment, matching ClosestOnSegment returning a.
        if (t2 < 1e-12) return 0;
        return Math.Clamp((p - a).Dot(ab) / t2, 0, 1);
    }

    /// <summary>Направление отрезка→градусы, против часовой стрелки от +X.</summary>
    public static double AngleDeg(Pt a, Pt b)
    {
        var d = b - a;
        // Atan2 gives (−180, 180]; equal points give 0.
        return Math.Atan2(d.Y, d.X) * 180.0 / Math.PI;
    }

    /// <summary>Пересечение прямых p1+t·d1 и p2+u·d2. Параллельные — null.</summary>
    public static Pt? LineIntersection(Pt p1, Pt d1, Pt p2, Pt d2)
    {
        double cross = d1.Cross(d2);
        // The parallel test is absolute, so it depends on the lengths of d1 and d2, which need not
        // be unit vectors.
        if (Math.Abs(cross) < 1e-12) return null;
        var diff = p2 - p1;
        // t is the parameter along d1 on the unbounded line, so the point can lie anywhere, not
        // just between given points.
        double t = diff.Cross(d2) / cross;
        return p1 + d1 * t;
    }

    /// <summary>Параметр пересечения отрезков.</summary>
    public static double? SegmentIntersectionParam(Pt a, Pt b, Pt c, Pt d)
    {
        var r = b - a;
        var s = d - c;
        double cross = r.Cross(s);
        // Parallel or collinear segments return null even when they overlap, so callers see no
        // crossing for them.
        if (Math.Abs(cross) < 1e-12) return null;
        double t = (c - a).Cross(s) / cross;
        double u = (c - a).Cross(r) / cross;
        const double Eps = 1e-9;
        // t runs along ab and u along cd; both must fall in [0, 1] with 1e-9 slack, so touching at
        // an endpoint still counts, and t is clamped back into range.
        if (t < -Eps || t > 1 + Eps || u < -Eps || u > 1 + Eps) return null;
        return Math.Clamp(t, 0, 1);
    }

    /// <summary>
    /// Обрезка полигона выпуклым полигоном (алгоритм Сазерленда–Ходжмана).
    /// </summary>
    public static List<Pt> ClipByConvex(IReadOnlyList<Pt> subject, IReadOnlyList<Pt> clip)
    {
        if (subject.Count < 3 || clip.Count < 3) return new List<Pt>();
        var c = new List<Pt>(clip);
        // The inside test below accepts points on the left of each clip edge, which is the inside
        // only for a counter-clockwise clip polygon.
        if (SignedArea(c) < 0) c.Reverse(); // обрезка идёт от положительного полуплоскости
        var result = new List<Pt>(subject);
        // Clipping stops early once the subject has been clipped away to nothing.
        for (int i = 0; i < c.Count && result.Count > 0; i++)
        {
            var from = c[i];
            var to = c[(i + 1) % c.Count];
            var input = result;
            result = new List<Pt>();
            for (int j = 0; j < input.Count; j++)
            {
                var curr = input[j];
                // For j = 0 prev wraps to the last vertex, so the closing edge of the subject is
                // also cut.
                var prev = input[(j + input.Count - 1) % input.Count];
                // The −1e-9 slack keeps points lying on the clip edge inside.
                bool currIn = (to - from).Cross(curr - from) >= -1e-9;
                bool prevIn = (to - from).Cross(prev - from) >= -1e-9;
                if (currIn)
                {
                    // Entering the half-plane emits the crossing point and then curr; leaving it
                    // emits only the crossing point; if Cut finds the edges parallel nothing extra
                    // is added.
                    if (!prevIn && Cut(prev, curr, from, to) is { } x) result.Add(x);
                    result.Add(curr);
                }
                else if (prevIn && Cut(prev, curr, from, to) is { } y)
                {
                    result.Add(y);
                }
            }
        }
        return result;

        static Pt? Cut(Pt p, Pt q, Pt from, Pt to)
        {
            var r = q - p;
            var s = to - from;
            double denom = r.Cross(s);
            if (Math.Abs(denom) < 1e-12) return null;
            // u is the parameter along pq where it meets the unbounded clip line; it is not
            // clamped.
            double u = (from - p).Cross(s) / denom;
            return p + r * u;
        }
    }

    /// <summary>Ориентированная площадь: положительная при обходе против часовой стрелки.</summary>
    private static double SignedArea(IReadOnlyList<Pt> polygon)
    {
        double s = 0;
        for (int i = 0; i < polygon.Count; i++)
        {
            var a = polygon[i];
            var b = polygon[(i + 1) % polygon.Count];
            // Shoelace term; e.g. the unit square (0,0),(1,0),(1,1),(0,1) sums to 2, giving +1 for
            // counter-clockwise order.
            s += a.X * b.Y - b.X * a.Y;
        }
        return s / 2;
    }

    /// <summary>Полигоны пересекаются: есть пересечение рёбер либо один внутри другого.</summary>
    public static bool PolygonsOverlap(IReadOnlyList<Pt> a, IReadOnlyList<Pt> b)
    {
        if (a.Count < 3 || b.Count < 3) return false;
        for (int i = 0; i < a.Count; i++)
        {
            for (int j = 0; j < b.Count; j++)
            {
                // Any pair of edges that cross or touch within 1e-9 is enough.
                if (SegmentIntersectionParam(a[i], a[(i + 1) % a.Count], b[j], b[(j + 1) % b.Count]) != null)
                    return true;
            }
        }
        // Catches full containment, where no edges cross; the Tolerance band in Contains also
        // makes shapes that just touch count as overlapping.
        return a.Any(p => Contains(b, p)) || b.Any(p => Contains(a, p));
    }

    /// <summary>
    /// Направление поворота полигона в вершине: +1 — выпуклый угол, −1 — вогнутый.
    /// С учётом ориентации контура, чтобы не зависеть от CW/CCW.
    /// </summary>
    public static int CornerTurn(IReadOnlyList<Pt> polygon, int index)
    {
        int n = polygon.Count;
        if (n < 3 || index < 0 || index >= n) return 0;
        var prev = polygon[(index - 1 + n) % n];
        var cur = polygon[index];
        var next = polygon[(index + 1) % n];
        // Positive when the path turns left at cur.
        double turn = (cur - prev).Cross(next - cur);
        double areaSign = SignedArea(polygon);
        // Collinear neighbours or a zero-area polygon give 0, as do fewer than three vertices or
        // an index out of range.
        if (Math.Abs(turn) < 1e-9 || Math.Abs(areaSign) < 1e-9) return 0;
        // A left turn in a counter-clockwise polygon (or a right turn in a clockwise one) is
        // convex; e.g. every corner of a counter-clockwise square gives turn > 0 and area > 0, so
        // +1.
        return turn > 0 == areaSign > 0 ? 1 : -1;
    }

    public static double PolygonArea(IReadOnlyList<Pt> polygon)
    {
        if (polygon.Count < 3) return 0;
        double s = 0;
        for (int i = 0; i < polygon.Count; i++)
        {
            var a = polygon[i];
            var b = polygon[(i + 1) % polygon.Count];
            s += a.X * b.Y - b.X * a.Y;
        }
        // The absolute value makes the result independent of vertex order.
        return Math.Abs(s) / 2;
    }

    public static double PolygonPerimeter(IReadOnlyList<Pt> polygon)
    {
        if (polygon.Count < 2) return 0;
        double s = 0;
        // Includes the closing edge, so two points give twice their distance.
        for (int i = 0; i < polygon.Count; i++)
            s += (polygon[(i + 1) % polygon.Count] - polygon[i]).Length;
        return s;
    }

    /// <summary>
    /// Ближайшая к точке позиция на полилинии: пройденная длина и расстояние до ближайшего
    /// сегмента.
    /// </summary>
    public static (double along, double distance) ClosestOnPolyline(IReadOnlyList<Pt> points, Pt p)
    {
        // An empty list reports double.MaxValue as the distance.
        if (points.Count == 0) return (0, double.MaxValue);
        if (points.Count == 1) return (0, p.DistanceTo(points[0]));
        double bestAlong = 0, best = double.MaxValue, before = 0;
        for (int i = 0; i + 1 < points.Count; i++)
        {
            var a = points[i];
            var b = points[i + 1];
            var q = ClosestOnSegment(p, a, b);
            double d = p.DistanceTo(q);
            // Strict comparison keeps the earliest segment on ties.
            if (d < best)
            {
                best = d;
                // along = lengths of all earlier segments plus the distance from a to the
                // projection; e.g. (0,0),(10,0),(10,10) and p = (12,5) give (15, 2) from the
                // second segment.
                bestAlong = before + a.DistanceTo(q);
            }
            before += a.DistanceTo(b);
        }
        return (bestAlong, best);
    }

    /// <summary>Точка на полилинии на расстоянии distance от её начала (clamped).</summary>
    public static (int segmentIndex, double segmentT) WalkPolyline(IReadOnlyList<Pt> points, double distance)
    {
        if (points.Count < 2) return (0, 0);
        // Zero or negative distance maps to the start of the first segment.
        if (distance <= 0) return (0, 0);
        double walked = 0;
        for (int i = 0; i + 1 < points.Count; i++)
        {
            double len = points[i].DistanceTo(points[i + 1]);
            // Zero-length segments are skipped so that (distance − walked) / len never divides by
            // zero.
            if (len < 1e-9) continue;
            if (distance <= walked + len)
                return (i, (distance - walked) / len);
            walked += len;
        }
        // A distance beyond the total length ends on the last segment at t = 1; e.g. for
        // (0,0),(10,0),(10,10) a distance of 15 returns (1, 0.5) from the loop, while 25 reaches
        // this line.
        return (points.Count - 2, 1.0);
    }

    public static double PolylineLength(IReadOnlyList<Pt> points)
    {
        double s = 0;
        // Open polyline: unlike PolygonPerimeter, no closing edge is added.
        for (int i = 1; i < points.Count; i++) s += (points[i] - points[i - 1]).Length;
        return s;
    }

    /// <summary>
    /// Смещение полилинии на <paramref name="distance"/> по нормали к сегментам. Вершины
    /// ставятся в точки пересечения смещённых прямых; вынос угла ограничен <c>4 · distance</c>.
    /// </summary>
    public static List<Pt> OffsetPolyline(IReadOnlyList<Pt> points, double distance)
    {
        var pts = new List<Pt>();
        foreach (var p in points)
        {
            // Drops points within Tolerance of the previous kept point, so NormalOf never has to
            // normalise a near-zero vector.
            if (pts.Count == 0 || pts[^1].DistanceTo(p) > Tolerance) pts.Add(p);
        }
        if (pts.Count < 2) return new List<Pt>();

        Pt NormalOf(int seg)
        {
            var d = (pts[seg + 1] - pts[seg]).Normalized();
            return d.Perp();
        }

        // End points are shifted only along the normal of their own segment; the sign of distance
        // picks the side.
        var result = new List<Pt> { pts[0] + NormalOf(0) * distance };
        for (int i = 1; i < pts.Count - 1; i++)
        {
            var nIn = NormalOf(i - 1);
            var nOut = NormalOf(i);
            var sum = nIn + nOut;
            // half is |nIn + nOut| / 2, the cosine of half the turning angle; e.g. a 90° turn
            // gives about 0.707, so the vertex moves distance·√2 along the bisector and lands on
            // both offset lines.
            double half = sum.Length / 2;
            // A full reversal makes the normals cancel, so the incoming normal is used instead.
            if (half < 1e-9)
            {
                result.Add(pts[i] + nIn * distance);
                continue;
            }
            // Множитель 1/cos половины угла; вынос ограничен 4·distance.
            double scale = Math.Min(1.0 / half, 4.0);
            result.Add(pts[i] + sum.Normalized() * (distance * scale));
        }
        result.Add(pts[^1] + NormalOf(pts.Count - 2) * distance);
        return result;
    }

    /// <summary>
    /// Части полилинии, лежащие снаружи полигона.
    /// </summary>
    public static List<List<Pt>> PolylineOutside(IReadOnlyList<Pt> line, IReadOnlyList<Pt> polygon)
    {
        var result = new List<List<Pt>>();
        List<Pt>? current = null;
        for (int s = 0; s + 1 < line.Count; s++)
        {
            var a = line[s];
            var b = line[s + 1];
            // Segments shorter than Tolerance are skipped without ending the current run.
            if (a.DistanceTo(b) < Tolerance) continue;
            var cuts = new List<double> { 0, 1 };
            for (int e = 0; e < polygon.Count; e++)
            {
                if (SegmentIntersectionParam(a, b, polygon[e], polygon[(e + 1) % polygon.Count]) is { } t
                    && t > 1e-9 && t < 1 - 1e-9)
                    cuts.Add(t);
            }
            cuts.Sort();
            for (int k = 0; k + 1 < cuts.Count; k++)
            {
                double t0 = cuts[k], t1 = cuts[k + 1];
                // A crossing at a polygon vertex shows up twice with the same t; the empty piece
                // between is skipped.
                if (t1 - t0 < 1e-9) continue;
                var mid = a + (b - a) * ((t0 + t1) / 2);
                // Each piece is judged by its midpoint; because of the Tolerance band, pieces
                // running along the boundary count as inside and are dropped.
                if (Contains(polygon, mid))
                {
                    // An inside piece ends the run, so the next outside piece starts a new
                    // polyline.
                    current = null;
                    continue;
                }
                if (current == null)
                {
                    // Outside pieces in a row, also across segments, are joined into one polyline;
                    // e.g. (−10,0)–(10,0) against the square [−5,5]² gives cuts 0, 0.25, 0.75, 1
                    // and two runs: (−10,0)–(−5,0) and (5,0)–(10,0).
                    current = new List<Pt> { a + (b - a) * t0 };
                    result.Add(current);
                }
                current.Add(a + (b - a) * t1);
            }
        }
        return result;
    }

    /// <summary>Центроид полигона; для вырожденных — среднее.</summary>
    public static Pt Centroid(IReadOnlyList<Pt> polygon)
    {
        if (polygon.Count == 0) return new Pt(0, 0);
        // One or two points fall back to the vertex average.
        if (polygon.Count < 3)
        {
            double sx = 0, sy = 0;
            foreach (var p in polygon) { sx += p.X; sy += p.Y; }
            return new Pt(sx / polygon.Count, sy / polygon.Count);
        }

        double a = 0, cx = 0, cy = 0;
        for (int i = 0; i < polygon.Count; i++)
        {
            var p1 = polygon[i];
            var p2 = polygon[(i + 1) % polygon.Count];
            double cross = p1.X * p2.Y - p2.X * p1.Y;
            a += cross;
            // Standard area-weighted centroid: Cx = Σ(xi + xi+1)·cross / (6A).
            cx += (p1.X + p2.X) * cross;
            cy += (p1.Y + p2.Y) * cross;
        }
        // Collinear vertices give zero area, so the vertex average is used.
        if (Math.Abs(a) < 1e-9)
        {
            double sx = 0, sy = 0;
            foreach (var p in polygon) { sx += p.X; sy += p.Y; }
            return new Pt(sx / polygon.Count, sy / polygon.Count);
        }
        a /= 2;
        // The signed area is kept so orientation cancels out; e.g. the square
        // (0,0),(2,0),(2,2),(0,2) gives a = 4, cx = 24, so Cx = 24 / 24 = 1.
        return new Pt(cx / (6 * a), cy / (6 * a));
    }

    /// <summary>До полигона: 0 внутри, дальше — до ближайшего ребра.</summary>
    public static double DistanceToPolygon(IReadOnlyList<Pt> polygon, Pt p)
    {
        if (polygon.Count < 3) return double.MaxValue;
        // Points inside or within Tolerance of the boundary count as distance 0.
        if (Contains(polygon, p)) return 0;
        double best = double.MaxValue;
        for (int i = 0; i < polygon.Count; i++)
            best = Math.Min(best, DistanceToSegment(p, polygon[i], polygon[(i + 1) % polygon.Count]));
        return best;
    }

    /// <summary>Кратчайшее расстояние до контура — без различия внутри/снаружи.</summary>
    public static double DistanceToBoundary(IReadOnlyList<Pt> polygon, Pt p)
    {
        // Only two vertices are needed here; with exactly two, the same edge is measured twice.
        if (polygon.Count < 2) return double.MaxValue;
        double best = double.MaxValue;
        for (int i = 0; i < polygon.Count; i++)
            best = Math.Min(best, DistanceToSegment(p, polygon[i], polygon[(i + 1) % polygon.Count]));
        return best;
    }

    public static bool Contains(IReadOnlyList<Pt> polygon, Pt p)
    {
        if (polygon.Count < 3) return false;
        // The boundary band is checked first, so points on an edge never depend on the ray test.
        for (int e = 0; e < polygon.Count; e++)
            if (DistanceToSegment(p, polygon[e], polygon[(e + 1) % polygon.Count]) <= Tolerance) return true;

        bool inside = false;
        // Even-odd ray cast towards +X; j trails i, so each edge including the closing one is
        // visited once.
        for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
        {
            var a = polygon[i];
            var b = polygon[j];
            // The half-open Y test leaves out horizontal edges, so b.Y − a.Y is never zero in the
            // division, and a vertex on the ray is counted once.
            if (a.Y > p.Y != b.Y > p.Y
                && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X)
                inside = !inside;
        }
        return inside;
    }

    /// <summary>
    /// Длина перекрытия двух почти коллинеарных отрезков вдоль ab, мм. Допуск
    /// <paramref name="tolerance"/> — допустимое удаление концов cd от прямой ab.
    /// </summary>
    public static double OverlapLength(Pt a, Pt b, Pt c, Pt d, double tolerance = 20.0)
    {
        var ab = b - a;
        double lenAb = ab.Length;
        if (lenAb < 1e-9) return 0;
        var dir = ab / lenAb;

        var cd = d - c;
        if (cd.Length < 1e-9) return 0;
        // |sin| of the angle between the segments; 0.02 is about 1.15°.
        double sineBetween = Math.Abs(dir.Cross(cd.Normalized()));
        // Коллинеарными считаем лишь почти параллельные отрезки.
        if (sineBetween > 0.02) return 0;

        double t1 = (c - a).Dot(dir);
        double t2 = (d - a).Dot(dir);
        // Both ends of cd must lie within tolerance of the unbounded line through ab.
        double perp1 = Math.Abs((c - a).Cross(dir));
        double perp2 = Math.Abs((d - a).Cross(dir));
        if (perp1 > tolerance || perp2 > tolerance) return 0;

        // The projected interval of cd is intersected with [0, |ab|], so the order of c and d does
        // not matter; e.g. ab = (0,0)–(100,0) and cd = (80,5)–(150,5) give 20.
        double overlapStart = Math.Max(0, Math.Min(t1, t2));
        double overlapEnd = Math.Min(lenAb, Math.Max(t1, t2));
        return Math.Max(0, overlapEnd - overlapStart);
    }

    /// <summary>
    /// Тот же контур с обходом против часовой стрелки.
    /// </summary>
    public static List<Pt> Normalize(IReadOnlyList<Pt> polygon)
    {
        // Works on a copy, so the caller's list is left unchanged.
        var p = new List<Pt>(polygon);
        double area = 0;
        for (int i = 0; i < p.Count; i++)
        {
            var a = p[i];
            var b = p[(i + 1) % p.Count];
            area += a.X * b.Y - b.X * a.Y;
        }
        // A zero-area contour keeps its order.
        if (area < 0) p.Reverse();
        return p;
    }

    /// <summary>Точка на расстоянии inset от середины ребра ab по нормали внутрь полигона; если она снаружи — по другую сторону.</summary>
    public static Pt InwardFrom(IReadOnlyList<Pt> polygon, Pt a, Pt b, double inset = 50.0)
    {
        var mid = (a + b) / 2;
        var dir = (b - a).Normalized();
        var normal = dir.Perp();
        var candidate = mid + normal * inset;
        // The opposite point is returned without a Contains check of its own.
        return Contains(polygon, candidate) ? candidate : mid - normal * inset;
    }
}
