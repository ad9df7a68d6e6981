/*
 * Builds cut lists from per-layer layout results. A shared filter walks the surface table rows and
 * keeps only panel and tile layers whose surface, layer and layout all resolve. Three builders
 * consume those layers: one totals identical cut sizes per material in master order, one lists
 * cuts and offcut per surface layer, and one describes irregular pieces. For each irregular piece
 * it gives the bounding size, the position from the surface corner and the outline edges. The
 * outline step splits every piece and hole edge where it crosses another edge and keeps only the
 * stretches that border the remaining piece.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LayoutHelper.Layout;

/// <summary>
/// 割付結果から加工表（材料別・面別）と変形板の一覧を作る。
/// </summary>
public static class CutLists
{
    /// <summary>
    /// Yields lazily, dropping rows whose surface, layer or layout cannot be found, so callers see
    /// only complete tuples; callers still treat Material as possibly null.
    /// </summary>
    static IEnumerable<(LayoutSurfaceItem Surface, int LayerNumber, LayoutLayer Layer, LayoutMaterial Material, LayoutResult Layout)> Layers(
        LayoutProject project, ProjectExpansionResult result)
    {
        foreach (var row in SurfaceTable.Rows(project, result))
        {
            // Only panel and tile layouts produce cut pieces here. Other kinds are skipped.
            if (row.Kind is not (LayoutKind.Panel or LayoutKind.Tile))
            {
                continue;
            }
            var surface = project.Surface(row.SurfaceId);
            if (surface == null)
            {
                continue;
            }
            var layer = surface.Layers.FirstOrDefault(l => l.Id == row.LayerId);
            if (layer == null)
            {
                continue;
            }
            var layout = result.Of(surface.Id, layer.Id)?.Layout;
            if (layout == null)
            {
                continue;
            }
            yield return (surface, row.LayerNumber, layer, project.Masters.LayoutMaterial(layer.LayoutMaterialId), layout);
        }
    }

    /// <summary>
    /// 面の表示名。ストーリが複数あるときはストーリ名を前に付ける。
    /// </summary>
    public static string PlaceName(LayoutProject project, LayoutSurfaceItem surface)
    {
        // With zero or one storey the bare surface name is used; otherwise the storey label and a
        // space are prefixed.
        if (project.Storeys.Count <= 1)
        {
            return surface.Name;
        }
        return project.StoreyLabel(project.Storey(surface.StoreyId)) + " " + surface.Name;
    }

    /// <summary>
    /// 材料ごとに、同じ寸法の切り出しを合計した加工表（マスタの並び順）。
    /// </summary>
    public static List<CutMaterialBlock> ByMaterial(LayoutProject project, ProjectExpansionResult result)
    {
        var blocks = new List<CutMaterialBlock>();
        // Orders material groups by their position in the master list; ids missing from it sort
        // last via int.MaxValue, e.g. masters [A, B] and groups B, X, A give A, B, X.
        var groups = Layers(project, result)
            .GroupBy(x => x.Layer.LayoutMaterialId)
            .OrderBy(g =>
            {
                var index = project.Masters.LayoutMaterials.FindIndex(m => m.Id == g.Key);
                return index < 0 ? int.MaxValue : index;
            });
        foreach (var group in groups)
        {
            // Cuts with the same width, height and irregular flag merge across all layers of the
            // material, summing counts overall and per place; rows sort by area descending, so
            // 900×1800 precedes 600×600, and on equal area regular (false) precedes irregular.
            var rows = group
                .SelectMany(x => x.Layout.CutList().Select(c => (Place: PlaceName(project, x.Surface), Cut: c)))
                .GroupBy(x => (x.Cut.WidthMm, x.Cut.HeightMm, x.Cut.Irregular))
                .Select(g => new CutTotalRow(
                    g.Key.WidthMm,
                    g.Key.HeightMm,
                    g.Key.Irregular,
                    g.Sum(x => x.Cut.Count),
                    g.GroupBy(x => x.Place)
                        .Select(p => new CutPlace(p.Key, p.Sum(x => x.Cut.Count)))
                        .ToList()))
                .OrderByDescending(r => r.WidthMm * r.HeightMm)
                .ThenBy(r => r.Irregular)
                .ToList();
            // Materials whose layers yield no cut rows are left out of the result.
            if (rows.Count != 0)
            {
                var name = group.First().Material?.Name ?? "（マスタにありません）";
                blocks.Add(new CutMaterialBlock(name, rows));
            }
        }
        return blocks;
    }

    /// <summary>
    /// 面・層ごとの加工表と残材。切り出しの無い層は除く。
    /// </summary>
    public static List<CutSurfaceBlock> BySurface(LayoutProject project, ProjectExpansionResult result)
    {
        // One block per layer with no merging across layers; blocks with no rows are filtered out
        // after construction.
        return Layers(project, result)
            .Select(x => new CutSurfaceBlock(
                project.StoreyLabel(project.Storey(x.Surface.StoreyId)),
                x.Surface.Name,
                x.LayerNumber,
                x.Material?.Name ?? "（マスタにありません）",
                x.Layout.CutList(),
                x.Layout.Offcut))
            .Where(b => b.Rows.Count > 0)
            .ToList();
    }

    /// <summary>
    /// 変形板の一覧。輪郭は開口を除いた形の辺で、外周矩形の左下を原点にする。
    /// </summary>
    public static List<IrregularPiece> Irregulars(LayoutProject project, ProjectExpansionResult result)
    {
        var pieces = new List<IrregularPiece>();
        foreach (var (surface, layerNumber, _, material, layout) in Layers(project, result))
        {
            // Reported X and Y positions are measured from this corner of the surface outline.
            var corner = Openings.Corner(surface.Outline);
            // Holes with fewer than three points cannot bound an area and are ignored when tracing
            // outlines.
            var holes = surface.Holes
                .Where(h => h.Outline.Count >= 3)
                .Select<LayoutHoleItem, IReadOnlyList<Pt>>(h => h.Outline)
                .ToList();
            // Numbers come from the whole layout, so a piece skipped for having no edges leaves a
            // gap in the numbering.
            foreach (var (piece, number) in IrregularNumbers(layout))
            {
                var edges = Outline(piece.Shape, holes);
                if (edges.Count == 0)
                {
                    continue;
                }
                // The bounding box is taken from edge endpoints, e.g. edges spanning x 1200 to
                // 2100 give a width of 900.
                var minX = edges.Min(e => Math.Min(e.Item1.X, e.Item2.X));
                var minY = edges.Min(e => Math.Min(e.Item1.Y, e.Item2.Y));
                var maxX = edges.Max(e => Math.Max(e.Item1.X, e.Item2.X));
                var maxY = edges.Max(e => Math.Max(e.Item1.Y, e.Item2.Y));
                var origin = new Pt(minX, minY);
                pieces.Add(new IrregularPiece(
                    project.StoreyLabel(project.Storey(surface.StoreyId)),
                    surface.Name,
                    layerNumber,
                    material?.Name ?? "（マスタにありません）",
                    number,
                    Math.Round(maxX - minX),
                    Math.Round(maxY - minY),
                    Math.Round(piece.AreaMm2 / 1e6, 3),
                    Math.Round(minX - corner.X),
                    Math.Round(minY - corner.Y),
                    edges.Select(e => (e.Item1 - origin, e.Item2 - origin)).ToList()));
            }
        }
        return pieces;
    }

    /// <summary>
    /// 変形板に 1 からの番号を振る。
    /// </summary>
    public static List<(LayoutPiece, int)> IrregularNumbers(LayoutResult layout)
    {
        // Numbers follow the order of layout.Pieces and count only irregular ones, e.g. [regular,
        // irregular, irregular] gives 1 and 2.
        return layout.Pieces
            .Where(p => p.Kind == PieceKind.Irregular)
            .Select((p, i) => (p, i + 1))
            .ToList();
    }

    /// <summary>
    /// 板の形と開口の辺のうち、板の残る側に接する部分だけを辺として返す。
    /// </summary>
    public static List<(Pt, Pt)> Outline(IReadOnlyList<Pt> shape, IReadOnlyList<IReadOnlyList<Pt>> holes)
    {
        var all = new List<IReadOnlyList<Pt>> { shape };
        all.AddRange(holes);
        var edges = new List<(Pt, Pt)>();

        // Splits a–b at the parameter of every crossing with any edge of the shape or holes. It
        // tests the midpoint of each sub-interval with keep and merges consecutive kept intervals
        // into one edge.
        void AddSegment(Pt a, Pt b, Func<Pt, bool> keep)
        {
            // The endpoints 0 and 1 are always present so the whole segment is covered.
            var cuts = new List<double> { 0d, 1d };
            foreach (var polygon in all)
            {
                for (var i = 0; i < polygon.Count; i++)
                {
                    var t = Geo.SegmentIntersectionParam(a, b, polygon[i], polygon[(i + 1) % polygon.Count]);
                    if (t.HasValue)
                    {
                        cuts.Add(t.Value);
                    }
                }
            }
            cuts.Sort();
            double? start = null;
            var end = 0d;
            for (var i = 0; i + 1 < cuts.Count; i++)
            {
                var from = cuts[i];
                var to = cuts[i + 1];
                // Duplicate or near-equal split parameters would give empty intervals, so these
                // are skipped.
                if (to - from < 1e-9)
                {
                    continue;
                }
                // For cuts [0, 0.4, 1], a kept midpoint at 0.2 and a rejected one at 0.7 emit a
                // single edge from a to a + 0.4(b − a).
                if (keep(a + (b - a) * ((from + to) / 2d)))
                {
                    start ??= from;
                    end = to;
                }
                else if (start.HasValue)
                {
                    edges.Add((a + (b - a) * start.Value, a + (b - a) * end));
                    start = null;
                }
            }
            // Flushes a kept run that reaches the end of the segment.
            if (start.HasValue)
            {
                edges.Add((a + (b - a) * start.Value, a + (b - a) * end));
            }
        }

        for (var i = 0; i < shape.Count; i++)
        {
            // Piece edges survive where they are not strictly inside a hole, so parts running
            // along a hole boundary are kept.
            AddSegment(shape[i], shape[(i + 1) % shape.Count], p => holes.All(h => !InsideStrictly(h, p)));
        }
        for (var k = 0; k < holes.Count; k++)
        {
            var hole = holes[k];
            // The lambda captures this per-iteration copy so it excludes the current hole when
            // testing against the others.
            var index = k;
            for (var i = 0; i < hole.Count; i++)
            {
                // Hole edges survive only strictly inside the piece and outside other holes, so a
                // hole edge lying on the piece boundary is not emitted twice.
                AddSegment(hole[i], hole[(i + 1) % hole.Count], p =>
                    InsideStrictly(shape, p) &&
                    holes.Where((_, j) => j != index).All(h => !InsideStrictly(h, p)));
            }
        }
        // Fragments of 0.5 or shorter are dropped.
        return edges.Where(e => e.Item1.DistanceTo(e.Item2) > 0.5).ToList();
    }

    /// <summary>
    /// Points within 0.5 of the boundary count as outside, which keeps edges that coincide with a
    /// boundary from being treated as interior.
    /// </summary>
    internal static bool InsideStrictly(IReadOnlyList<Pt> polygon, Pt p)
    {
        return Geo.Contains(polygon, p) && Geo.DistanceToBoundary(polygon, p) > 0.5;
    }
}
