/*
 * Keeps rectangular openings in a surface in two forms: a rectangle measured from the lower-left
 * corner of the surface outline's bounding box, and the hole's outline points. Place and PlaceAll
 * rebuild the outline from the rectangle, and RectOf reads a rectangle back from a four-point
 * axis-aligned outline. SetRect and Add write a new rectangle; for a hole taken from a drawing,
 * SetRect maps the corners through the function from ToRaw and keeps drawing points, falling back
 * to a plain rectangle when no mapping exists or a corner does not map.
 */
namespace LayoutHelper.Layout;

/// <summary>開口の矩形（面の外形の左下を原点とした位置と大きさ・mm）。</summary>
public sealed class OpeningRect
{
    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }

    /// <summary>
    /// All properties are doubles, so the memberwise copy is independent of the original.
    /// </summary>
    public OpeningRect Clone() => (OpeningRect)MemberwiseClone();
}

/// <summary>開口（面の矩形の穴）の作成・編集の規約（言語非依存）。
///
/// ・<see cref="LayoutHoleItem.Rect"/> があれば矩形が正で、外形点は面の外形の
///   左下を原点に振り直して持つ。
/// ・図から取った開口（<see cref="LayoutHoleItem.Sketch"/> が空でない）は、図の点に
///   戻せるなら図の点として持ち、<see cref="LayoutHoleItem.Rect"/> は持たない。
/// ・<see cref="RectOf"/> は軸平行の矩形でなければ null を返す。</summary>
public static class Openings
{
    /// <summary>部材図の対象枠の原点（形はこの原点から振る）。</summary>
    public static Pt Corner(IReadOnlyList<Pt> outline) => outline.Count == 0
        ? new Pt(0, 0)
        : new Pt(outline.Min(p => p.X), outline.Min(p => p.Y));

    /// <summary>部材図での大きさ（幅/高さ）。</summary>
    public static (double W, double H) Extent(IReadOnlyList<Pt> outline) =>
        outline.Count == 0
            ? (0, 0)
            : (outline.Max(p => p.X) - outline.Min(p => p.X),
               outline.Max(p => p.Y) - outline.Min(p => p.Y));

    /// <summary>矩形の形から外形点を振り直して図に載せる。</summary>
    public static void Place(LayoutSurfaceItem surface, LayoutHoleItem hole)
    {
        var rect = hole.Rect;
        if (rect is null) return;
        // Example: surface corner (100, 50) and a rect at X 200, Y 0, 900×2000 give the outline
        // (300,50), (1200,50), (1200,2050), (300,2050).
        var o = Corner(surface.Outline);
        var x = o.X + rect.X;
        var y = o.Y + rect.Y;
        hole.Outline =
            [new(x, y), new(x + rect.Width, y), new(x + rect.Width, y + rect.Height), new(x, y + rect.Height)];
    }

    /// <summary>面の開口をすべて矩形の形から振り直す。</summary>
    public static void PlaceAll(LayoutSurfaceItem surface)
    {
        foreach (var hole in surface.Holes)
            Place(surface, hole);
    }

    /// <summary>開口の矩形の形（軸平行の矩形でなければ null）。</summary>
    public static OpeningRect? RectOf(LayoutSurfaceItem surface, LayoutHoleItem hole)
    {
        // A stored rectangle wins and is returned as a copy, so callers can edit it without
        // touching the hole.
        if (hole.Rect is { } rect) return rect.Clone();
        if (!IsAxisRect(hole.Outline)) return null;
        var o = Corner(surface.Outline);
        var c = Corner(hole.Outline);
        var (w, h) = Extent(hole.Outline);
        // Offsets are between the two bounding-box corners, and every value is rounded to 0.1 mm.
        return new OpeningRect { X = Round(c.X - o.X), Y = Round(c.Y - o.Y), Width = Round(w), Height = Round(h) };
    }

    /// <summary>開口に矩形の形を入れる（幅か高さがないなら false）。
    /// 図から取った開口は、<paramref name="toRaw"/> で図の点に戻せればそのまま図の開口として残す。</summary>
    public static bool SetRect(LayoutSurfaceItem surface, LayoutHoleItem hole, OpeningRect rect,
        Func<Pt, Pt?>? toRaw = null)
    {
        if (rect.Width <= 0 || rect.Height <= 0) return false;
        if (!hole.Sketch.IsEmpty && toRaw is not null)
        {
            var o = Corner(surface.Outline);
            var outline = FromCorners(new Pt(o.X + rect.X, o.Y + rect.Y),
                new Pt(o.X + rect.X + rect.Width, o.Y + rect.Y + rect.Height))!;
            var raw = outline.Select(toRaw).ToList();
            // Every corner must map; if any returns null, the code below turns the hole into a
            // plain rectangle and drops its sketch points.
            if (raw.All(p => p.HasValue))
            {
                hole.Sketch.Raw = raw.Select(p => p.Value).ToList();
                hole.Outline = outline;
                hole.Rect = null;
                return true;
            }
        }
        // The rectangle becomes the stored form and the sketch is replaced by a new one, so the
        // drawing points are no longer kept.
        hole.Rect = rect.Clone();
        hole.Sketch = new Sketch();
        Place(surface, hole);
        return true;
    }

    /// <summary>mm の点を図の点に戻す変換（図がないか校正されていなければ null）。</summary>
    public static Func<Pt, Pt?>? ToRaw(LayoutProject project, Sketch sketch)
    {
        var drawing = project.Drawing(sketch.DrawingId);
        // Without the drawing, the page or calibration there is no way back to drawing points, and
        // SetRect then stores a plain rectangle.
        if (drawing is null || !drawing.Pages.TryGetValue(sketch.PageNumber, out var page) || !page.IsCalibrated)
            return null;
        return page.FromMm;
    }

    /// <summary>矩形の既定の大きさ（壁は 900×2000 で下端に付け、ほかは 600×600 で中央）。</summary>
    public static OpeningRect Default(LayoutSurfaceItem surface)
    {
        var (w, h) = Extent(surface.Outline);
        var wall = surface.Part == SurfacePart.Wall;
        // 壁は 900×2000（ドア口）
        double dw = Math.Min(wall ? 900 : 600, w), dh = Math.Min(wall ? 2000 : 600, h);
        // Example: a 3600×2400 wall gives X 1350, Y 0, 900×2000; a 400×3000 floor gives a width
        // clamped to 400, X 0, Y 1200, height 600.
        return new OpeningRect { X = Round((w - dw) / 2), Y = wall ? 0 : Round((h - dh) / 2), Width = dw, Height = dh };
    }

    /// <summary>矩形の穴を追加する。</summary>
    public static LayoutHoleItem? Add(LayoutSurfaceItem surface, OpeningRect rect, string? name = null)
    {
        if (rect.Width <= 0 || rect.Height <= 0) return null;
        var hole = new LayoutHoleItem
        {
            Name = string.IsNullOrWhiteSpace(name) ? SurfaceFinder.NextHoleName(surface) : name.Trim(),
            Rect = rect.Clone(),
        };
        // The outline is built and the name chosen before the hole joins surface.Holes.
        Place(surface, hole);
        surface.Holes.Add(hole);
        return hole;
    }

    /// <summary>2点から矩形の点列を作る（幅か高さがないなら null）。</summary>
    public static List<Pt>? FromCorners(Pt a, Pt b)
    {
        double x1 = Math.Min(a.X, b.X), x2 = Math.Max(a.X, b.X);
        double y1 = Math.Min(a.Y, b.Y), y2 = Math.Max(a.Y, b.Y);
        // Corners may come in any order; a span under 1e-6 in either direction gives null.
        return x2 - x1 < 1e-6 || y2 - y1 < 1e-6
            ? null
            : [new(x1, y1), new(x2, y1), new(x2, y2), new(x1, y2)];
    }

    /// <summary>軸平行の矩形（90° 角・水平垂直の辺だけ）。</summary>
    public static bool IsAxisRect(IReadOnlyList<Pt> outline)
    {
        if (outline.Count != 4) return false;
        for (var i = 0; i < 4; i++)
        {
            var p = outline[i];
            var q = outline[(i + 1) % 4];
            var horizontal = Math.Abs(p.Y - q.Y) <= 0.5;
            var vertical = Math.Abs(p.X - q.X) <= 0.5;
            // Each edge, including the closing one from the fourth point to the first, must be
            // within 0.5 mm of horizontal or vertical but not both; an edge that is both has zero
            // length.
            if (horizontal == vertical) return false;
        }
        return true;
    }

    private static double Round(double v) => Math.Round(v, 1);
}
