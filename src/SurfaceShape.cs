/*
 * Edits a surface outline vertex by vertex, keeping three parallel lists in step: outline points,
 * raw sketch points when their count matches, and edge kinds. Elevation walls refer to a floor
 * edge by number, so Insert and Remove renumber every wall standing on that floor. Each edit ends
 * by placing openings again.
 */
namespace LayoutHelper.Layout;

/// <summary>表面の形を直す操作を、画面から切り離したもの。壊れた入力は何もしない。</summary>
public static class SurfaceShape
{
    public const int MinVertices = 3;

    /// <summary>輪郭の中で最も近い頂点。</summary>
    public static int NearestVertex(LayoutSurfaceItem surface, Pt mm)
    {
        int best = -1;
        double distance = double.MaxValue;
        for (int i = 0; i < surface.Outline.Count; i++)
        {
            double d = (surface.Outline[i] - mm).Length;
            if (d < distance) { best = i; distance = d; }
        }
        // Returns -1 when the outline is empty; ties keep the lower index.
        return best;
    }

    /// <summary>輪郭の最も近い辺。辺<c>i</c>は頂点<c>i</c>と次の頂点を結ぶ。</summary>
    public static int NearestEdge(LayoutSurfaceItem surface, Pt mm)
    {
        int n = surface.Outline.Count;
        int best = -1;
        double distance = double.MaxValue;
        for (int i = 0; i < n; i++)
        {
            double d = Geo.DistanceToSegment(mm, surface.Outline[i], surface.Outline[(i + 1) % n]);
            if (d < distance) { best = i; distance = d; }
        }
        return best;
    }

    /// <summary>頂点を移す。元の点もあわせて写し、較正し直しても崩さない。</summary>
    public static void Move(LayoutSurfaceItem surface, int index, Pt mm, Pt? raw)
    {
        if (index < 0 || index >= surface.Outline.Count) return;
        surface.Outline[index] = mm;
        if (raw is { } p && surface.Sketch.Raw.Count == surface.Outline.Count) surface.Sketch.Raw[index] = p;
        Openings.PlaceAll(surface);
    }

    /// <summary>辺に頂点を足す。辺の値は足した辺に引き継ぐ。立ち上がりは辺を番号で見ているので付け替える。</summary>
    public static void Insert(LayoutProject project, LayoutSurfaceItem surface, int edge, Pt mm, Pt? raw)
    {
        int n = surface.Outline.Count;
        if (edge < 0 || edge >= n) return;
        surface.SyncEdges();
        surface.Outline.Insert(edge + 1, mm);
        if (raw is { } p && surface.Sketch.Raw.Count == n) surface.Sketch.Raw.Insert(edge + 1, p);
        // Both halves of the split edge take its kind. Walls on higher edges shift up one, so
        // splitting edge 2 moves walls on 3 to 4 and leaves walls on 2 on the first half.
        surface.EdgeKinds.Insert(edge + 1, surface.EdgeKinds[edge]);
        foreach (LayoutSurfaceItem wall in WallsOf(project, surface))
            if (wall.Elevation.Edge > edge) wall.Elevation.Edge++;
        Openings.PlaceAll(surface);
    }

    /// <summary>頂点を消す。三角形までしか減らさない。辺が無くなるので、立ち上がりは残りの辺に寄せて付け替える。</summary>
    public static bool Remove(LayoutProject project, LayoutSurfaceItem surface, int index)
    {
        int n = surface.Outline.Count;
        if (index < 0 || index >= n || n <= MinVertices) return false;
        surface.SyncEdges();

        int prevEdge = (index - 1 + n) % n;
        // For index 0 this is edge 0; otherwise it is the edge ending at the removed vertex.
        int edge = Math.Min(prevEdge, index); // 合わさった辺に引き継ぐ側の辺
        EdgeKind kind = surface.EdgeKinds[edge];
        surface.Outline.RemoveAt(index);
        if (surface.Sketch.Raw.Count == n) surface.Sketch.Raw.RemoveAt(index);
        surface.EdgeKinds.RemoveAt(index);

        // 合わさった辺が引き継ぐ。もう一方の辺に立つものは外す。
        int keeper = index == 0 ? n - 2 : index - 1;
        // keeper is where the merged edge lands after removal: index - 1, or the last edge for
        // index 0.
        surface.EdgeKinds[keeper] = kind;
        foreach (LayoutSurfaceItem wall in WallsOf(project, surface))
        {
            int e = wall.Elevation.Edge;
            if (e < 0) continue;
            // With five vertices and index 2, walls on edge 1 stay, edge 2 is detached to -1, and
            // 3 and 4 become 2 and 3. With index 0, edge 0 goes to 3 and edge 4 is detached.
            wall.Elevation.Edge = e == edge ? keeper
                : e == prevEdge || e == index ? -1
                : e > index ? e - 1 : e;
        }
        Openings.PlaceAll(surface);
        return true;
    }

    /// <summary>
    /// A null project yields no walls.
    /// </summary>
    private static IEnumerable<LayoutSurfaceItem> WallsOf(LayoutProject project, LayoutSurfaceItem floor)
        => project?.Surfaces.Where(s => s.Elevation is { } e && e.FloorId == floor.Id)
           ?? Array.Empty<LayoutSurfaceItem>();
}
