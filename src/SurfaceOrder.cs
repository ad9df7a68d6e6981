/*
 * Reorders surfaces by rewriting their integer Order values. A move within a sibling list reuses
 * the Order values the siblings already hold, so surfaces outside the list keep their positions;
 * Normalize makes those values unique first. A drawing move reorders project.Drawings and then
 * re-sorts each storey's walls to follow it.
 */
namespace LayoutHelper.Layout;

/// <summary>姿図の順序を動かす。先頭に近いものが手前に描かれる。</summary>
public static class SurfaceOrder
{
    public static bool Move(LayoutProject project, IReadOnlyList<LayoutSurfaceItem> siblings, LayoutSurfaceItem surface, int index)
    {
        int from = IndexOf(siblings, surface);
        if (from < 0) return false;
        // An index past either end is clamped to the first or last slot.
        index = Math.Clamp(index, 0, siblings.Count - 1);
        if (index == from) return false;

        Normalize(project);
        // The siblings' own values, in ascending order, are handed out again in the new list
        // order.
        List<int> slots = siblings.Select(s => s.Order).OrderBy(o => o).ToList();
        List<LayoutSurfaceItem> rest = siblings.Where(s => s != surface).ToList();
        rest.Insert(index, surface);
        for (int i = 0; i < rest.Count; i++) rest[i].Order = slots[i];
        return true;
    }

    /// <summary>目標の手前または奥へ最小限だけ動かす。どちら側かは、移す先で目標がいる側で決まる。</summary>
    public static bool MoveNextTo(
        LayoutProject project, IReadOnlyList<LayoutSurfaceItem> siblings,
        LayoutSurfaceItem surface, LayoutSurfaceItem target, bool after)
    {
        if (surface == target) return false;
        int from = IndexOf(siblings, surface);
        int to = IndexOf(siblings, target);
        if (from < 0 || to < 0) return false;
        int index = to + (after ? 1 : 0);
        // Removing the surface shifts later indices down by one: moving from 1 to after target 3
        // gives index 4, then 3.
        if (from < index) index--;
        return Move(project, siblings, surface, index);
    }

    /// <summary>図面を動かし、壁の順序を図面の並びに合わせ直す。</summary>
    public static bool MoveDrawingNextTo(LayoutProject project, Guid drawingId, Guid targetId, bool after)
    {
        if (drawingId == targetId) return false;
        int from = project.Drawings.FindIndex(d => d.Id == drawingId);
        if (from < 0 || project.Drawings.FindIndex(d => d.Id == targetId) < 0) return false;

        List<Guid> before = project.Drawings.Select(d => d.Id).ToList();
        Drawing drawing = project.Drawings[from];
        project.Drawings.RemoveAt(from);
        project.Drawings.Insert(project.Drawings.FindIndex(d => d.Id == targetId) + (after ? 1 : 0), drawing);
        // A drop that leaves the order unchanged, such as placing a drawing after the one it
        // already follows, reports false.
        if (before.SequenceEqual(project.Drawings.Select(d => d.Id))) return false;

        SortWallsByDrawing(project);
        return true;
    }

    /// <summary>壁の順序を図面の並びに合わせる。図面の無いものは後に置く。</summary>
    public static void SortWallsByDrawing(LayoutProject project)
    {
        Normalize(project);
        foreach (Guid storeyId in project.Surfaces.Select(s => s.StoreyId).Distinct().ToList())
        {
            List<LayoutSurfaceItem> walls = project.SurfacesOf(storeyId).Where(s => s.Part == SurfacePart.Wall).ToList();
            // Walls without a sketch, or whose drawing is no longer in the list, sort last.
            // OrderBy is stable, so ties keep their current order.
            List<int> slots = walls.Select(w => w.Order).ToList();
            List<LayoutSurfaceItem> sorted = walls.OrderBy(s =>
                s.Sketch.IsEmpty ? int.MaxValue : project.Drawings.FindIndex(d => d.Id == s.Sketch.DrawingId) is var i and >= 0 ? i : int.MaxValue).ToList();
            for (int i = 0; i < sorted.Count; i++) sorted[i].Order = slots[i];
        }
    }

    /// <summary>通し番号に空きや重複が無いように詰める。古いファイルは一意でないことがある。</summary>
    public static void Normalize(LayoutProject project)
    {
        // Nothing to do when every Order is already distinct.
        if (project.Surfaces.Select(s => s.Order).Distinct().Count() == project.Surfaces.Count) return;
        int n = 0;
        // Sorted by Order and then by list position, so 5, 2, 2 become 2, 0, 1.
        foreach (LayoutSurfaceItem s in project.Surfaces.Select((s, i) => (Surface: s, Index: i))
                                                        .OrderBy(x => x.Surface.Order).ThenBy(x => x.Index).Select(x => x.Surface).ToList())
            s.Order = n++;
    }

    private static int IndexOf(IReadOnlyList<LayoutSurfaceItem> list, LayoutSurfaceItem item)
    {
        // Reference identity, not equality, finds the item.
        for (int i = 0; i < list.Count; i++) if (ReferenceEquals(list[i], item)) return i;
        return -1;
    }
}
