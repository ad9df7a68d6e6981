/*
 * Holds the raw point lists that tie drawn items to a drawing page, along with dimension-line
 * geometry. One unit normal of segment a→b is used in two ways: it shifts the segment sideways by
 * a signed offset to place the dimension, and it turns a dragged point back into that offset. The
 * file also records which outline edge an elevation is taken from, and how many items a drawing is
 * used by.
 */
namespace LayoutHelper.Layout;

/// <summary>スケッチ。生の線。ここからは壊さない。</summary>
public sealed class Sketch
{
    public List<Pt> Raw { get; set; } = [];
    public Guid DrawingId { get; set; }
    public int PageNumber { get; set; }
    /// <summary>
    /// A sketch with no points is treated as belonging to no page, so LayoutProject skips it when
    /// counting or removing items, even if its DrawingId matches.
    /// </summary>
    public bool IsEmpty => Raw.Count == 0;
}

/// <summary>寸法線。2点を結ぶ線分。</summary>
public sealed class DimensionLine
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Sketch Sketch { get; set; } = new();

    /// <summary>線分から寸法線までの離れ（pt）。左へ出すか右へ出すかの符号つき。</summary>
    public double OffsetPt { get; set; }
    public string Memo { get; set; } = "";

    /// <summary>
    /// A and B index Raw directly and throw when there are fewer than two points, so check this
    /// first.
    /// </summary>
    public bool IsValid => Sketch.Raw.Count == 2;
    public Pt A => Sketch.Raw[0];
    public Pt B => Sketch.Raw[1];

    /// <summary>寸法線の両端。線分を法線方向に離したものになる。</summary>
    public static (Pt A, Pt B) Body(Pt a, Pt b, double offset)
    {
        var n = Normal(a, b);
        return (new Pt(a.X + n.X * offset, a.Y + n.Y * offset),
                new Pt(b.X + n.X * offset, b.Y + n.Y * offset));
    }

    /// <summary>点が線分のどちら側にどれだけ離れているか。ドラッグで離れを決める。</summary>
    public static double OffsetOf(Pt a, Pt b, Pt p)
    {
        var n = Normal(a, b);
        // This is the dot product of a→p with the unit normal. Passing the result to Body puts the
        // line level with p; for example, a=(0,0), b=(10,0) and p=(3,-5) give 5.
        return (p.X - a.X) * n.X + (p.Y - a.Y) * n.Y;
    }

    private static Pt Normal(Pt a, Pt b)
    {
        var dx = b.X - a.X;
        var dy = b.Y - a.Y;
        var len = Math.Sqrt(dx * dx + dy * dy);
        // The normal is (dy, -dx)/len. For a=(0,0) and b=(10,0) it is (0,-1), so a positive offset
        // moves the line toward negative Y. A zero-length segment gives (0,0), so Body returns the
        // points unmoved and OffsetOf returns 0.
        return len < 1e-9 ? new Pt(0, 0) : new Pt(dy / len, -dx / len);
    }
}

/// <summary>立面になる面の印もち元。どの階・どの辺から立面にするか。</summary>
public sealed class ElevationSource
{
    public Guid FloorId { get; set; }
    /// <summary>起こす輪の何辺目（0始まり）。</summary>
    public int Edge { get; set; }
}

/// <summary>図面が何に使われているかの数。</summary>
public sealed record DrawingUsage(int Surfaces, int Holes, int Dimensions)
{
    public bool IsEmpty => Surfaces == 0 && Holes == 0 && Dimensions == 0;
}
