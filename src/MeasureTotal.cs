/*
 * Turns the per-trade material totals into flat summary-table rows, in trade order and then master
 * order, with blank text fields and zero prices set to null so they print as empty cells.
 */
using System.Globalization;

namespace LayoutHelper.Layout;

/// <summary>集計表1行。空の項目と単価が 0 のときは空欄。
/// Quantity は繰上げ後の数量。</summary>
public sealed record MeasureTotalRow(
    string? Trade, string? Category, string Name, string? Spec,
    string Unit, decimal Quantity, decimal? Price, string? Memo)
{
    /// <summary>数量列用の文字列 (不変カルチャ)。</summary>
    public static string Num(decimal value)
        => value.ToString(CultureInfo.InvariantCulture);
}

public static class MeasureTotal
{
    /// <summary>
    /// The already rounded double quantity is converted to decimal and rounded again to 6 places
    /// away from zero, so the column shows no conversion noise.
    /// </summary>
    public static List<MeasureTotalRow> Build(LayoutProject project, IEnumerable<LayoutDetailLine> lines)
        => MaterialTotals.ByTrade(project.Masters, lines)
            .SelectMany(trade => trade.Lines.Select(line => new MeasureTotalRow(
                Empty(line.Trade), Empty(line.Category), line.Name,
                Empty(line.Spec), Empty(line.Unit),
                Math.Round((decimal)line.RoundedQuantity, 6, MidpointRounding.AwayFromZero),
                line.Price == 0 ? null : line.Price,
                Empty(line.Memo))))
            .ToList();

    private static string? Empty(string? text) => string.IsNullOrWhiteSpace(text) ? null : text;
}
