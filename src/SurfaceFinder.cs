/*
 * Chooses which surface a hole belongs to, and hands out the next free running names for surfaces
 * and holes.
 */
namespace LayoutHelper.Layout;

/// <summary>開口がどの表面につくかを決め、表面と開口の通し記号を付ける。</summary>
public static class SurfaceFinder
{
    public const double DefaultReachMm = 300.0;

    /// <summary>輪の中心を含む表面があればそれ、無ければ一番近い表面を選ぶ。届かなければ<c>null</c>。</summary>
    /// <param name="preferred">複数が重なるとき、こちらを優先する。</param>
    public static LayoutSurfaceItem? ForHole(
        IEnumerable<LayoutSurfaceItem> candidates, IReadOnlyList<Pt> hole,
        LayoutSurfaceItem? preferred = null, double reachMm = DefaultReachMm)
    {
        if (hole.Count == 0) return null;
        Pt center = Geo.Centroid(hole);
        // Outlines with fewer than three points have no area and are ignored.
        List<LayoutSurfaceItem> shapes = candidates.Where(s => s.Outline.Count >= 3).ToList();

        // 中心を含む表面のうちで、優先するものを先に、次に小さい方（入れ子のとき外側に降りない）。
        if (shapes.Where(s => Geo.Contains(s.Outline, center))
            .OrderBy(s => s == preferred ? 0 : 1).ThenBy(s => Math.Abs(Geo.PolygonArea(s.Outline))).FirstOrDefault() is { } inside)
            return inside;

        LayoutSurfaceItem? best = null;
        double bestDistance = double.MaxValue;
        foreach (LayoutSurfaceItem s in shapes)
        {
            double d = Geo.DistanceToPolygon(s.Outline, center);
            // Reach is inclusive: with the default, a centre 300 mm away qualifies and one 301 mm
            // away does not.
            if (d > reachMm || d > bestDistance + 1e-6) continue;
            // Distances within 1 mm of the current best count as a tie and keep the earlier
            // surface unless this one is preferred, so 100 followed by 99.5 keeps the first.
            if (Math.Abs(d - bestDistance) < 1.0 && s != preferred && best is not null) continue; // 同じ距離なら先のもの
            best = s;
            bestDistance = d;
        }
        return best;
    }

    /// <summary>階の中で空いている部位の通し記号。</summary>
    public static string NextName(LayoutProject project, Guid storeyId, SurfacePart part)
    {
        string prefix = MasterNames.Of(part);
        HashSet<string> taken = project.Surfaces.Where(s => s.StoreyId == storeyId).Select(s => s.Name).ToHashSet();
        // Counting starts after the existing surfaces of this part, then skips any name already
        // used on the storey. With two such surfaces and prefix+3 taken, the result is prefix+4.
        int n = project.Surfaces.Count(s => s.StoreyId == storeyId && s.Part == part) + 1;
        while (taken.Contains(prefix + n)) n++;
        return prefix + n;
    }

    /// <summary>表面の中で空いている開口の記号。</summary>
    public static string NextHoleName(LayoutSurfaceItem surface)
    {
        HashSet<string> taken = surface.Holes.Select(h => h.Name).ToHashSet();
        int n = surface.Holes.Count + 1;
        while (taken.Contains($"開口{n}")) n++;
        return $"開口{n}";
    }
}
