/*
 * Converts surface and hole sketches, stored as raw points on a drawing page, into millimetre
 * outlines through that page's calibration, so outlines can be rebuilt after recalibration.
 * Rebuild walks every surface, refreshing edges and placing openings, then rebuilds beams once at
 * the end.
 */
namespace LayoutHelper.Layout;

public static class Sketches
{
    /// <summary>図面上の生の点からmmへ変換する。較正していないものは変換しない。</summary>
    public static List<Pt>? ToMm(Drawing? drawing, Sketch sketch)
    {
        if (drawing is null || sketch.IsEmpty) return null;
        if (!drawing.Pages.TryGetValue(sketch.PageNumber, out PageCalibration? calibration) || !calibration.IsCalibrated) return null;
        List<Pt> result = new(sketch.Raw.Count);
        foreach (Pt raw in sketch.Raw)
        {
            // All or nothing: one point that fails to convert discards the whole sketch.
            if (calibration.ToMm(raw) is not { } mm) return null;
            result.Add(mm);
        }
        return result;
    }

    /// <summary>編集の記録。元の点と写したページを残すので、再び較正しても崩さない。</summary>
    public static void Record(Sketch sketch, Guid drawingId, int page, IEnumerable<Pt> raw)
    {
        sketch.DrawingId = drawingId;
        sketch.PageNumber = page;
        sketch.Raw = raw.ToList();
    }

    /// <summary>較正し直した図面を渡して、外形と開口を作り直す。</summary>
    public static void Rebuild(LayoutProject project)
    {
        void Apply(Sketch sketch, Action<List<Pt>> assign)
        {
            if (sketch.IsEmpty) return;
            // When conversion fails, the existing outline is left as it was.
            if (ToMm(project.Drawing(sketch.DrawingId), sketch) is { } mm) assign(mm);
        }

        foreach (LayoutSurfaceItem s in project.Surfaces)
        {
            Apply(s.Sketch, outline => s.Outline = outline);
            // Runs after the surface outline is replaced and before hole outlines and openings are
            // placed.
            s.SyncEdges();
            foreach (LayoutHoleItem h in s.Holes) Apply(h.Sketch, outline => h.Outline = outline);
            Openings.PlaceAll(s);
        }
        Beams.Rebuild(project);
    }
}
