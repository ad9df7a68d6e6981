/*
 * Checks Beams on a 6000×4000 room traced on a plan, with a ceiling and a floor sketched from the
 * same points. Beams.Create adds a beam's faces as surfaces, records the ceiling it lies under and
 * cuts the ceiling or the wall it runs along. Beams.Rebuild recomputes the faces after the beam or
 * the ceiling changes, and Beams.Remove takes the faces and cuts away. Room runs Sketches.Rebuild
 * after recording the sketches, so the outlines are in millimetres before any beam is laid.
 */
using static LayoutHelper.Layout.Tests.Fixtures;

namespace LayoutHelper.Layout.Tests;

public class BeamsTests
{
    /// <summary>A plan at 1 mm a point (y drawn upwards), with a 6000×4000 ceiling and the floor under it.</summary>
    private static (LayoutProject Project, Drawing Plan, LayoutSurfaceItem Ceiling, LayoutSurfaceItem Floor) Room()
    {
        var project = LayoutProject.CreateNew();
        var plan = new Drawing { Name = "天井伏図" };
        // A reference from (0,0) to (1,0) that is 1 mm long makes one point one millimetre, so the
        // raw points are already millimetres.
        plan.Calibration(0).RefX = new ReferenceDimension(new Pt(0, 0), new Pt(1, 0), 1);
        project.Drawings.Add(plan);
        List<Pt> raw = [new(0, 0), new(6000, 0), new(6000, 4000), new(0, 4000)];
        LayoutSurfaceItem Add(SurfacePart part, string name)
        {
            var s = new LayoutSurfaceItem { StoreyId = project.Storeys[0].Id, Part = part, Name = name, Category = "天井" };
            Sketches.Record(s.Sketch, plan.Id, 0, raw);
            s.Layers.Add(new LayoutLayer { LayoutMaterialId = Library.LayoutMaterialId(Library.GypsumBoard) });
            project.Surfaces.Add(s);
            return s;
        }
        var ceiling = Add(SurfacePart.Ceiling, "天井1");
        var floor = Add(SurfacePart.Floor, "床1");
        Sketches.Rebuild(project);
        return (project, plan, ceiling, floor);
    }

    /// <summary>
    /// Every beam here is 400 wide and 300 deep, which the asserts below see as the bottom face's
    /// width and the side faces' height.
    /// </summary>
    private static BeamItem Beam(LayoutProject project, Drawing plan, double x0, double y0, double x1, double y1) =>
        Beams.Create(project, project.Storeys[0].Id, plan.Id, 0, new Pt(x0, y0), new Pt(x1, y1), 400, 300);

    [Fact]
    public void Create_AFreeBeamHasThreeFacesAndCutsItsCeiling()
    {
        var (project, plan, ceiling, _) = Room();

        // It runs 4000 along y = 2000, away from every edge, so it is free and gets a bottom and
        // two sides.
        var beam = Beam(project, plan, 1000, 2000, 5000, 2000);

        Assert.Equal(("G1", ceiling.Id, true), (beam.Name, beam.CeilingId, beam.Free));
        var faces = Beams.FacesOf(project, beam);
        Assert.Equal(["G1 下面", "G1 側面1", "G1 側面2"], faces.Select(f => f.Name));
        Assert.Equal(4000 * 400, Geo.PolygonArea(faces[0].Outline), 6);
        Assert.All(faces.Skip(1), f => Assert.Equal(4000 * 300, Geo.PolygonArea(f.Outline), 6));
        Assert.All(faces, f => Assert.Equal((SurfacePart.Beam, "天井", Library.LayoutMaterialId(Library.GypsumBoard)),
            (f.Part, f.Category, f.Layers[0].LayoutMaterialId)));
        var cut = Assert.Single(Beams.Cuts(project, ceiling));
        Assert.Equal("梁型 G1", cut.Name);

        var result = ProjectExpansion.Expand(project);
        // The ceiling is 6000 × 4000 = 24 m²; the bottom face, 4000 × 400 = 1.6 m², is taken out
        // of it and laid as its own surface.
        Assert.Equal(24 - 1.6, Q(result.Of(ceiling.Id, ceiling.Layers[0].Id)!.Layout, "A"), 6);
        Assert.Equal(1.6, Q(result.Of(faces[0].Id, faces[0].Layers[0].Id)!.Layout, "A"), 6);
    }

    [Fact]
    public void Beams_OnAnEdgeCutTheWallTheyTouchAndGoWithTheirFaces()
    {
        var (project, plan, ceiling, floor) = Room();
        var heights = Enumerable.Range(0, 4).ToDictionary(e => e, _ => 2400.0);
        var walls = Elevations.Apply(project, floor, Elevations.Plan(Elevations.Walls(floor.Outline, heights)), [], null);
        var south = walls.Single(w => w.Elevation!.Edge == 0);

        // This beam lies along y = 0, the floor's edge 0, so it is not free and has one side only.
        var beam = Beam(project, plan, 1000, 0, 5000, 0);

        Assert.False(beam.Free);
        Assert.Equal(["G1 下面", "G1 側面"], Beams.FacesOf(project, beam).Select(f => f.Name));
        var cut = Assert.Single(Beams.Cuts(project, south));
        // Along the wall from 1000 to 5000, and 300 deep from the wall's top (its largest y).
        var (x0, top) = (south.Outline.Min(p => p.X), south.Outline.Max(p => p.Y));
        Assert.Equal(Rect(x0 + 1000, top - 300, x0 + 5000, top), cut.Outline);
        Assert.Empty(Beams.Cuts(project, walls.Single(w => w.Elevation!.Edge == 2)));
        // EngineSurface adds beam cuts as holes; the ceiling's and the south wall's together come
        // to 2.
        Assert.Equal(2, Beams.EngineSurface(project, ceiling).Holes.Count + Beams.EngineSurface(project, south).Holes.Count);

        Beams.Remove(project, beam);
        Assert.Empty(Beams.FacesOf(project, beam));
        Assert.Empty(Beams.Cuts(project, ceiling));
        Assert.Empty(Beams.Cuts(project, south));
    }

    [Fact]
    public void Rebuild_FollowsTheCeilingAndTheBeamsKind()
    {
        var (project, plan, ceiling, _) = Room();
        // The ceiling ends at x = 6000, so the faces take only the 5000 under it.
        var beam = Beam(project, plan, 1000, 2000, 9000, 2000);   // runs 3000 past the ceiling
        var bottom = Beams.FacesOf(project, beam)[0];
        Assert.Equal(5000, Openings.Extent(bottom.Outline).W, 6);
        Assert.Equal(5000, Openings.Extent(Beams.FacesOf(project, beam)[1].Outline).W, 6);

        // Making it an edge beam drops one side face on rebuild, while the bottom face stays the
        // same object.
        beam.Free = false;
        Beams.Rebuild(project);
        Assert.Equal(2, Beams.FacesOf(project, beam).Count);
        Assert.Same(bottom, Beams.FacesOf(project, beam)[0]);

        // With the ceiling gone, CeilingId clears and nothing clips the bottom face, which grows
        // to the beam's full 8000.
        project.Surfaces.Remove(ceiling);
        Beams.Rebuild(project);
        Assert.Null(beam.CeilingId);
        Assert.Equal(8000, Openings.Extent(bottom.Outline).W, 6);
        // G1 is still taken, so the next name on the storey is G2.
        Assert.Equal("G2", Beams.NextName(project, project.Storeys[0].Id));
    }
}
