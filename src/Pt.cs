/*
 * Immutable 2D point that doubles as a vector, with arithmetic, length and products.
 */
namespace LayoutHelper.Layout;

public readonly record struct Pt(double X, double Y)
{
    public static Pt operator +(Pt a, Pt b) => new(a.X + b.X, a.Y + b.Y);
    public static Pt operator -(Pt a, Pt b) => new(a.X - b.X, a.Y - b.Y);
    public static Pt operator *(Pt a, double k) => new(a.X * k, a.Y * k);
    public static Pt operator /(Pt a, double k) => new(a.X / k, a.Y / k);

    public double Length => Math.Sqrt(X * X + Y * Y);
    /// <summary>
    /// Near-zero vectors normalize to (0, 0) instead of dividing by zero.
    /// </summary>
    public Pt Normalized() { var l = Length; return l < 1e-12 ? new(0, 0) : new(X / l, Y / l); }
    public Pt Perp() => new(-Y, X);
    public double Dot(Pt other) => X * other.X + Y * other.Y;
    /// <summary>
    /// Z component of the 3D cross product, positive when other lies counter-clockwise from this.
    /// </summary>
    public double Cross(Pt other) => X * other.Y - Y * other.X;
    public double DistanceTo(Pt other) => (this - other).Length;

    public override string ToString() => $"({X:0.##}, {Y:0.##})";
}
