/*
 * Evaluates arithmetic over quantities with a recursive-descent parser. Expression handles + and
 * -, Term handles * × / ÷, and Factor reads signs, parentheses, symbol words and numbers, so * and
 * / bind tighter than + and -. TryEvaluate looks symbols up in the caller's table and reads any
 * unknown symbol as zero. Validate binds each allowed symbol to the number 1 and runs the parser
 * in strict mode, so an unknown word fails. Syntax errors travel as FormatException and become the
 * error text, while SymbolsIn only scans for words without parsing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace LayoutHelper.Layout;

/// <summary>
/// 基礎数量の式を評価する。記号（英字で始まる語）と四則演算・カッコを、
/// 数値と単位を持った量（<see cref="Qty"/>）で計算する。
/// </summary>
public static class BaseExpression
{
    public static bool TryEvaluate(string expression, IReadOnlyDictionary<string, Qty> values,
        out Qty result, out string? error)
    {
        result = Qty.Zero;
        error = null;
        var text = (expression ?? "").Trim();
        // Blank input succeeds with Qty.Zero here, whereas Validate rejects the same blank input.
        if (text.Length == 0) return true; // 空欄は 0 とみなす（その記号は無い扱い）。
        var p = new Parser(text, values);
        try
        {
            result = p.Parse();
            return true;
        }
        catch (FormatException e)
        {
            error = e.Message;
            return false;
        }
    }

    /// <summary>基礎数量の式として書けるかを調べる（図面の入力欄の検査用。値は見ない）。
    /// どの記号も1として試す。記号表にない英字の記号（入力の誤り）はここで見つかる。</summary>
    public static bool Validate(string expression, out string? error)
        => Validate(expression, LayoutSymbols.All.Select(s => s.Symbol), out error);

    /// <summary>使ってよい記号を指定して検査する。</summary>
    public static bool Validate(string expression, IEnumerable<string> allowed, out string? error)
    {
        error = null;
        var text = (expression ?? "").Trim();
        if (text.Length == 0) { error = "基礎数量が空です。"; return false; }
        var values = new Dictionary<string, Qty>(StringComparer.Ordinal);
        // A later duplicate name overwrites the earlier entry, and because every value is 1 only
        // the shape of the expression matters.
        foreach (var name in allowed) values[name] = Qty.Number(1d, name);
        var p = new Parser(text, values, strict: true);
        try { p.Parse(); return true; }
        catch (FormatException e) { error = e.Message; return false; }
    }

    /// <summary>式に出てくる記号を、出現順で（重複なく）取り出す。</summary>
    public static IReadOnlyList<string> SymbolsIn(string expression)
    {
        var found = new List<string>();
        for (int i = 0; i < (expression ?? "").Length; i++)
        {
            // A word starts with an ASCII letter and continues over letters and digits, the same
            // rule Factor uses, so "2A3" yields "A3" and the leading digit is skipped.
            if (!char.IsAsciiLetter(expression![i])) continue;
            int start = i;
            while (i < expression.Length && char.IsAsciiLetterOrDigit(expression[i])) i++;
            var word = expression[start..i];
            if (!found.Contains(word)) found.Add(word);
            // Step back so the loop's i++ lands on the character that ended the word instead of
            // skipping it.
            i--;
        }
        return found;
    }

    /// <summary>
    /// The parser shares one cursor, _at, and every method leaves it just past what it consumed.
    /// </summary>
    private sealed class Parser(string text, IReadOnlyDictionary<string, Qty> values, bool strict = false)
    {
        private string _text = text;
        private IReadOnlyDictionary<string, Qty> _values = values;
        private bool _strict = strict;
        private int _at;

        public Qty Parse()
        {
            var value = Expression();
            Skip();
            // Anything Expression could not consume is an error here; for example, in "A)" the
            // stray ")" stops Expression and is reported.
            if (_at < _text.Length)
                throw new FormatException($"「{_text[_at]}」は基礎数量の式に使えません。");
            return value;
        }

        /// <summary>
        /// Both the ASCII space and the full-width space count as blanks.
        /// </summary>
        private void Skip()
        {
            while (_at < _text.Length && (_text[_at] == ' ' || _text[_at] == '　')) _at++;
        }

        private Qty Expression()
        {
            var node = Term();
            Skip();
            while (_at < _text.Length && (_text[_at] == '+' || _text[_at] == '-'))
            {
                var op = _text[_at++];
                var right = Term();
                Skip();
                // The loop folds from the left, so "A-B-C" computes (A-B)-C.
                node = op == '+' ? node + right : node - right;
            }
            return node;
        }

        private Qty Term()
        {
            var node = Factor();
            Skip();
            while (_at < _text.Length && (_text[_at] == '*' || _text[_at] == '×' || _text[_at] == '/' || _text[_at] == '÷'))
            {
                var op = _text[_at++];
                var right = Factor();
                Skip();
                node = op == '*' || op == '×' ? node * right : node / right;
            }
            return node;
        }

        private Qty Factor()
        {
            Skip();
            if (_at >= _text.Length) throw new FormatException("式が途中で終わっています。");
            // Unary signs recurse, so "--2" gives 2, and they bind tighter than multiplication, so
            // "-A*B" is (-A)*B.
            if (_text[_at] == '+') { _at++; return Factor(); }
            if (_text[_at] == '-') { _at++; return -Factor(); }
            if (_text[_at] == '(' || _text[_at] == '（')
            {
                _at++;
                var inner = Expression();
                Skip();
                // Either closing form is accepted whichever opening form was used, so "(A）"
                // parses.
                if (_at >= _text.Length || (_text[_at] != ')' && _text[_at] != '）'))
                    throw new FormatException("カッコが閉じていません。");
                _at++;
                return inner.Parenthesized();
            }
            if (char.IsAsciiLetter(_text[_at]))
            {
                int start = _at;
                while (_at < _text.Length && char.IsAsciiLetterOrDigit(_text[_at])) _at++;
                var word = _text[start.._at];
                if (_strict && !_values.ContainsKey(word))
                    throw new FormatException("「" + word + "」は使えない記号です。");
                // Outside strict mode an unknown symbol evaluates to Qty.Zero rather than failing.
                return _values.TryGetValue(word, out var value) ? value : Qty.Zero;
            }
            if (char.IsAsciiDigit(_text[_at]) || _text[_at] == '.')
            {
                int start = _at;
                while (_at < _text.Length && (char.IsAsciiDigit(_text[_at]) || _text[_at] == '.')) _at++;
                var word = _text[start.._at];
                if (!double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                    throw new FormatException("「" + word + "」を数値として読めません。");
                return Qty.Number(number);
            }
            throw new FormatException($"「{_text[_at]}」は基礎数量の式に使えません。");
        }
    }
}
