/*
 * Provides an immutable quantity that carries a number together with a readable formula, and the
 * arithmetic operators build both in step. Each result records the rank of its outermost operator,
 * and that rank decides where parentheses go when the result becomes an operand. Bracketed notes
 * travel inside the text and can be stripped out. An empty text marks an absent quantity: addition
 * passes over it, while multiplication or division with it yields Zero.
 */
using System.Globalization;

namespace LayoutHelper.Layout;

/// <summary>式つきの量。値と「どう出したか」の文字列を持つ、読むだけの値。</summary>
public readonly record struct Qty
{
    /// <summary>
    /// Its text is empty, so it counts as absent and leaves the other operand unchanged in addition
    /// and Sum.
    /// </summary>
    public static readonly Qty Zero = new(0, "", 0);

    public double Value { get; }

    /// <summary>式の表示。注記つきの文字。</summary>
    public string Text { get; }

    /// <summary>結合の強さ。0=値そのもの、1=乗除、2=加減。足し引きは左から続けて書けるが、掛け算は括弧で囲む。</summary>
    public int Rank { get; }

    private Qty(double value, string text, int rank) { Value = value; Text = text; Rank = rank; }

    public bool IsEmpty => Text.Length == 0;

    /// <summary>既に決まっている値。注記を付ける。</summary>
    public static Qty Number(double value, string? comment = null, int decimals = Decimals)
    {
        // The value is rounded half away from zero before the text is built, so the two agree; for
        // example, 1.25 with 1 decimal becomes 1.3.
        var rounded = Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        var text = Format(rounded) + Comment(comment);
        return new Qty(rounded, text, 0);
    }

    public const int Decimals = 3;

    /// <summary>書かれた式から作る。値は別に求めておいた同じ値。</summary>
    public static Qty FromFormula(double value, string? text)
        => string.IsNullOrWhiteSpace(text) ? Zero : new Qty(value, text.Trim(), 2);

    /// <summary>注記を足す。</summary>
    public Qty WithComment(string? comment)
    {
        if (string.IsNullOrWhiteSpace(comment) || IsEmpty) return this;
        // A sum is bracketed before the note so that the note covers the whole sum, and the result
        // ranks as a plain value; for example, "1+2" with note w becomes "(1+2)[w]".
        if (Rank == 2)
            return new Qty(Value, "(" + Text + ")" + Comment(comment), 0);
        return new Qty(Value, Text + Comment(comment), Rank);
    }

    /// <summary>注記を省いた式。</summary>
    public string CleanText => StripComments(Text);

    public static Qty operator +(Qty a, Qty b)
    {
        if (a.IsEmpty) return b;
        if (b.IsEmpty) return a;
        // 右の式が負の値で始まるとき（床面積から幅木分を引くなど）は、
        // さらに「+」を挟むとマイナス２つになるため、そのまま続ける。
        var right = b.Text;
        var sign = right.StartsWith('-') ? "" : "+";
        // A sum on the right needs no brackets, because a+(b-c) and a+b-c read the same.
        return new Qty(a.Value + b.Value, a.Text + sign + right, 2);
    }
    public static Qty operator -(Qty a, Qty b)
    {
        if (b.IsEmpty) return a;
        var negated = -b;
        if (a.IsEmpty) return negated;
        // Subtraction adds the negation; the negated text already starts with '-', so nothing is
        // inserted between the parts. For example, 5 minus (2+1) gives "5-(2+1)" with the value 2.
        return new Qty(a.Value + negated.Value, a.Text + negated.Text, 2);
    }
    public static Qty operator -(Qty a)
    {
        if (a.IsEmpty) return a;
        var text = a.Rank == 2 || a.Text.StartsWith('-') ? "-(" + a.Text + ")" : "-" + a.Text;
        // A negated sum becomes a bracketed term ranked as a product; other ranks are kept. A text
        // that already begins with a minus is bracketed too, so "-2" gives "-(-2)".
        return new Qty(-a.Value, text, a.Rank == 2 ? 1 : a.Rank);
    }
    public static Qty operator *(Qty a, Qty b)
    {
        if (a.IsEmpty || b.IsEmpty) return Zero;
        // The left operand is bracketed only when it is a sum. The right operand is also bracketed
        // when it starts with '-', giving "2*(-3)" rather than "2*-3".
        return new Qty(a.Value * b.Value, Wrap(a, 1) + "*" + WrapRight(b, 1), 1);
    }
    /// <summary>
    /// k passes through Number, so it is rounded to 3 decimals first; for example, 0.12345 becomes
    /// 0.123.
    /// </summary>
    public static Qty operator *(Qty a, double k) => a * Number(k);
    public static Qty operator /(Qty a, Qty b)
    {
        // A zero divisor gives Zero rather than infinity.
        if (a.IsEmpty || b.IsEmpty || b.Value == 0) return Zero;
        // The divisor is bracketed unless it is a plain value, so 6/(2*3) is not read as 6/2*3.
        return new Qty(a.Value / b.Value, Wrap(a, 1) + "/" + WrapRight(b, 0), 1);
    }
    public static Qty operator /(Qty a, double k) => a / Number(k);

    public static Qty Sum(IEnumerable<Qty> items)
    {
        var total = Zero;
        // Absent items are skipped, and an empty sequence returns Zero.
        foreach (var q in items) total += q;
        return total;
    }

    /// <summary>式を括弧で囲む。表示だけで、値は変えない。</summary>
    public Qty Parenthesized() => IsEmpty || Rank == 0 ? this : new Qty(Value, "(" + Text + ")", 0);

    private static string Wrap(Qty q, int rank) => q.Rank <= rank ? q.Text : "(" + q.Text + ")";
    private static string WrapRight(Qty q, int rank) =>
        q.Rank <= rank && !q.Text.StartsWith('-') ? q.Text : "(" + q.Text + ")";

    private static string Comment(string? comment) =>
        string.IsNullOrWhiteSpace(comment) ? "" : "[" + comment.Replace('[', '(').Replace(']', ')') + "]";

    public static string Format(double value) =>
        value.ToString("0.#########", CultureInfo.InvariantCulture);

    /// <summary>式から注記（角括弧で挟んだ部分）を外す。</summary>
    public static string StripComments(string text)
    {
        if (text.IndexOf('[') < 0) return text;
        var sb = new System.Text.StringBuilder(text.Length);
        var depth = 0;
        foreach (var ch in text)
        {
            if (ch == '[') { depth++; continue; }
            // A stray ']' outside any note is dropped rather than kept.
            if (ch == ']') { if (depth > 0) depth--; continue; }
            if (depth == 0) sb.Append(ch);
        }
        return sb.ToString();
    }

    public override string ToString() => IsEmpty ? "-" : Text + " = " + Format(Value);
}
