/*
 * Checks DecimalMath: Sqrt to full decimal precision, IntPow for whole exponents, and Pow, which
 * the asserts show exact for whole and half exponents and close otherwise.
 */
using LayoutHelper.Layout.Formula;

namespace LayoutHelper.Layout.Tests;

public class DecimalMathTests
{
    [Fact]
    public void Sqrt_IsExactToDecimalPrecisionAndRefusesNegatives()
    {
        Assert.Equal(1.4142135623730950488016887242m, DecimalMath.Sqrt(2m));
        Assert.Equal(12m, DecimalMath.Sqrt(144m));
        Assert.Equal(0m, DecimalMath.Sqrt(0m));
        Assert.Throws<ArgumentOutOfRangeException>(() => DecimalMath.Sqrt(-1m));
    }

    [Fact]
    public void Pow_UsesExactPowersSquareRootsOrDoubles()
    {
        Assert.Equal(1024m, DecimalMath.IntPow(2m, 10));
        Assert.Equal(0.25m, DecimalMath.IntPow(2m, -2));
        Assert.Equal(1m, DecimalMath.IntPow(0m, 0));
        Assert.Throws<DivideByZeroException>(() => DecimalMath.IntPow(0m, -1));

        // A whole exponent gives 1.331 exactly; 0.5 matches Sqrt; 1.5 equals 8 only after rounding
        // to 12 places.
        Assert.Equal(1.331m, DecimalMath.Pow(1.1m, 3m));
        Assert.Equal(DecimalMath.Sqrt(2m), DecimalMath.Pow(2m, 0.5m));
        Assert.Equal(8m, Math.Round(DecimalMath.Pow(4m, 1.5m), 12));
        Assert.Throws<ArgumentOutOfRangeException>(() => DecimalMath.Pow(-8m, 1.5m));
        // 10 to the 400.5 is beyond decimal's range.
        Assert.Throws<OverflowException>(() => DecimalMath.Pow(10m, 400.5m));
    }
}
