/*
 * Checks drawings and their page calibrations: a page maps raw points to millimetres through a
 * rotation and a scale taken from reference lines. Sketches.Rebuild turns recorded sketches into
 * surface and hole outlines, and the project counts and removes what was traced on a drawing.
 * Dimension lines are checked for their offset from two points.
 */
using static LayoutHelper.Layout.Tests.Fixtures;

namespace LayoutHelper.Layout.Tests;

public class DrawingsTests
{
    /// <summary>A page drawn 36.87° askew: the line (0,0)–(80,60) is 100 pt long and 5000 mm real.</summary>
    private static Drawing SkewedDrawing()
    {
        // (80,60) lies at atan2(60, 80) ≈ 36.87° and is 100 pt long, so the reference gives 5000 /
        // 100 = 50 mm a point, and SetHorizontalBy levels that line.
        var drawing = new Drawing { Name = "平面図" };
        var page = drawing.Calibration(1);
        page.SetHorizontalBy(new Pt(0, 0), new Pt(80, 60));
        page.RefX = new ReferenceDimension(new Pt(0, 0), new Pt(80, 60), 5000);
        return drawing;
    }

    [Fact]
    public void Sketches_AreTurnedIntoMillimetresAndDrawingsKnowTheirUses()
    {
        var project = LayoutProject.CreateNew();
        var drawing = SkewedDrawing();
        project.Drawings.Add(drawing);
        var room = Wall(project, 1, 1);
        // Four 100 pt sides at right angles: a square turned by the page's rotation.
        Sketches.Record(room.Sketch, drawing.Id, 1, [new(0, 0), new(80, 60), new(20, 140), new(-60, 80)]);
        var other = Wall(project, 3600, 2400);
        var hole = Openings.Add(other, Openings.Default(other))!;
        Sketches.Record(hole.Sketch, drawing.Id, 1, [new(0, 0), new(8, 6), new(2, 14)]);
        var dimension = new DimensionLine();
        Sketches.Record(dimension.Sketch, drawing.Id, 3, [new(0, 0), new(10, 0)]);
        project.Dimensions.Add(dimension);

        Sketches.Rebuild(project);

        // The square turned upright: 100 pt a side at 50 mm a point.
        Assert.Equal([new(0, 0), new(5000, 0), new(5000, 5000), new(0, 5000)],
            room.Outline.Select(p => new Pt(Math.Round(p.X, 6), Math.Round(p.Y, 6))));
        Assert.Equal(4, room.EdgeKinds.Count);
        Assert.Equal(25, Geo.PolygonArea(room.Outline) / 1e6, 6);
        Assert.Equal([1, 3], MeasuredPages.Of(project, drawing.Id).Order());
        // One surface, one hole and one dimension were recorded on the drawing.
        Assert.Equal(new DrawingUsage(1, 1, 1), project.UsageOf(drawing.Id));

        // Removing the drawing takes the room traced on it, the hole traced on the other wall and
        // the dimension, and returns the same usage it counted.
        Assert.Equal(new DrawingUsage(1, 1, 1), project.RemoveDrawing(drawing.Id));
        Assert.Equal([other], project.Surfaces);
        Assert.Empty(other.Holes);
        Assert.Empty(project.Dimensions);
        Assert.Empty(project.Drawings);
        Assert.True(project.UsageOf(drawing.Id).IsEmpty);
    }

    [Fact]
    public void Calibration_IsInvertibleUnderSkewAndNeedsAUsableReference()
    {
        var page = SkewedDrawing().Pages[1];
        var raw = new Pt(37, -12);
        // ToMm then FromMm returns the raw point to 9 places despite the skew.
        var back = page.FromMm(page.ToMm(raw)!.Value)!.Value;
        Assert.Equal(raw.X, back.X, 9);
        Assert.Equal(raw.Y, back.Y, 9);
        // (0,0) to (-60,80) is also 100 pt, so 5000 mm.
        Assert.Equal(5000, page.DistanceMm(new Pt(0, 0), new Pt(-60, 80))!.Value, 6);   // the other side of the square

        var reversed = new PageCalibration();
        // Picking the same line from its other end gives the same rotation.
        reversed.SetHorizontalBy(new Pt(80, 60), new Pt(0, 0));
        Assert.Equal(page.RotationRad, reversed.RotationRad, 12);

        // A vertical reference only: it gives both scales, from its length across the x axis too.
        var upright = new PageCalibration { RefY = new ReferenceDimension(new Pt(5, 0), new Pt(5, 20), 2000) };
        // 20 pt for 2000 mm is 100 mm a point on both axes; 0.35277… is 25.4 / 72, the millimetres
        // in one 1/72-inch point, so the denominator is about 283.5.
        Assert.Equal((100.0, 100.0), (upright.MmPerPointX!.Value, upright.MmPerPointY!.Value));
        Assert.Equal(100 / 0.35277777777777777, upright.ScaleDenominator(CalibrationAxis.X)!.Value, 9);

        // A reference whose ends coincide still counts as calibrated, but it maps no point.
        var point = new PageCalibration { RefX = new ReferenceDimension(new Pt(3, 3), new Pt(3, 3), 1000) };
        Assert.True(point.IsCalibrated);
        Assert.Null(point.ToMm(new Pt(1, 1)));

        // An uncalibrated or missing page leaves the outline as it was.
        var project = LayoutProject.CreateNew();
        var drawing = new Drawing();
        drawing.Calibration(0);
        project.Drawings.Add(drawing);
        var wall = Wall(project, 3600, 2400);
        Sketches.Record(wall.Sketch, drawing.Id, 0, [new(0, 0), new(1, 0), new(1, 1)]);
        // Page 0 exists but has no reference, so ToMm gives null.
        Assert.Null(Sketches.ToMm(drawing, wall.Sketch));
        Sketches.Rebuild(project);
        Assert.Equal(Rect(0, 0, 3600, 2400), wall.Outline);
    }

    [Fact]
    public void SetHorizontalBy_GivesAVerticalLineOneRotationEitherWay()
    {
        var up = new PageCalibration { RefX = new ReferenceDimension(new Pt(100, 100), new Pt(300, 100), 4000) };
        var down = new PageCalibration { RefX = up.RefX };
        up.SetHorizontalBy(new Pt(100, 100), new Pt(100, 300));
        down.SetHorizontalBy(new Pt(100, 300), new Pt(100, 100));
        // The vertical line picked upwards or downwards gives 90° either way, and both map points
        // alike.
        Assert.Equal(90, up.RotationDeg, 9);
        Assert.Equal(up.ToMm(new Pt(150, 200)), down.ToMm(new Pt(150, 200)));
    }

    [Fact]
    public void DimensionLine_IsOffsetAlongItsNormal()
    {
        var (a, b) = DimensionLine.Body(new Pt(0, 0), new Pt(10, 0), 5);
        // For a line running along +x, an offset of 5 moves it to y = -5; OffsetOf reads 5 back
        // from a point on that side, and 0 when the line's two points coincide.
        Assert.Equal((new Pt(0, -5), new Pt(10, -5)), (a, b));
        Assert.Equal(5, DimensionLine.OffsetOf(new Pt(0, 0), new Pt(10, 0), new Pt(3, -5)));
        Assert.Equal(0, DimensionLine.OffsetOf(new Pt(2, 2), new Pt(2, 2), new Pt(7, 9)));
        Assert.False(new DimensionLine().IsValid);
    }
}
