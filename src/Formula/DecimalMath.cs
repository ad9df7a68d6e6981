/*
 * Computes decimal square roots and powers. Sqrt refines a double-precision seed with Newton
 * steps, IntPow uses binary exponentiation, and Pow sends integral exponents to IntPow, 0.5 to
 * Sqrt and any other exponent through double Math.Pow.
 */
namespace LayoutHelper.Layout.Formula;

/// <summary>
/// 計算書の正解を算出するための decimal 数学。
/// </summary>
public static class DecimalMath
{
    /// <summary>円周率（PI と同じ定数）。</summary>
    public static readonly decimal Pi = 3.1415926535897932384626433833m;

    /// <summary>
    /// decimal の平方根。ニュートン法で求めるが、まずダブル精度で目安をつけて
    /// 収束を速くする。
    /// </summary>
    public static decimal Sqrt(decimal x)
    {
        if (x < decimal.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(x), "平方根の中が負の値です。");
        }

        // Zero returns early because the Newton step below divides by the guess.
        if (x == decimal.Zero)
        {
            return decimal.Zero;
        }

        decimal guess;
        try
        {
            var root = Math.Sqrt((double)x);
            guess = double.IsFinite(root) && root > 0d
                ? (decimal)root
                : x / 2m;
        }
        catch (OverflowException)
        {
            guess = x / 2m;
        }

        // A tiny double root can round to zero as a decimal, which would make the division below
        // fail.
        if (guess <= decimal.Zero)
        {
            guess = x / 2m;
        }

        decimal previous = default;
        // Stops when a step leaves the guess unchanged, or after 50 steps if rounding makes it
        // oscillate.
        for (var i = 0; i < 50 && guess != previous; i++)
        {
            previous = guess;
            guess = (guess + x / guess) / 2m;
        }

        return guess;
    }

    /// <summary>decimal の整数べき乗（負の指数も可）。</summary>
    public static decimal IntPow(decimal baseValue, int exponent)
    {
        if (exponent == 0)
        {
            return decimal.One;
        }

        var negative = exponent < 0;
        // Widening to long first keeps Math.Abs from overflowing on int.MinValue.
        var power = Math.Abs((long)exponent);
        var result = decimal.One;
        var factor = baseValue;

        while (power > 0)
        {
            // Square-and-multiply: for exponent 5 (binary 101), the result takes factor b, then
            // b^4, giving b^5.
            if ((power & 1L) == 1L)
            {
                result *= factor;
            }

            power >>= 1;
            // Skipping the last squaring avoids an unused product that could overflow decimal.
            if (power > 0)
            {
                factor *= factor;
            }
        }

        if (!negative)
        {
            return result;
        }

        if (result == decimal.Zero)
        {
            throw new DivideByZeroException("0 の負のべき乗は計算できません。");
        }

        return decimal.One / result;
    }

    /// <summary>
    /// べき乗。指数が整数なら <see cref="IntPow"/>、0.5 なら <see cref="Sqrt"/>、
    /// それ以外はダブル精度で計算する。
    /// </summary>
    public static decimal Pow(decimal baseValue, decimal exponent)
    {
        if (exponent == decimal.Truncate(exponent)
            && exponent >= int.MinValue && exponent <= int.MaxValue)
        {
            return IntPow(baseValue, (int)exponent);
        }

        if (exponent == 0.5m)
        {
            return Sqrt(baseValue);
        }

        if (baseValue < decimal.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(baseValue), "負の値に小数のべき乗はできません。");
        }

        // The result carries only double precision, and the cast back can throw if it exceeds the
        // decimal range.
        var downgraded = Math.Pow((double)baseValue, (double)exponent);
        if (!double.IsFinite(downgraded))
        {
            throw new OverflowException("べき乗の結果が大きすぎます。");
        }

        return (decimal)downgraded;
    }
}
