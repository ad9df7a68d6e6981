/*
 * Converts the material master to and from comma-separated text whose header row names the columns
 * in Japanese. Materials writes a header and one quoted row per material. ReadMaterials parses
 * text with the nested Table and matches each row to an existing material, first by code and then
 * by trade, category, name and spec. It then updates that material or adds a new one, and finally
 * gives four-digit codes to materials still without one. Problems and counts go into a CsvReport
 * instead of being thrown.
 */
using System.Globalization;
using System.Text;

namespace LayoutHelper.Layout;

public static class MasterCsv
{
    // -------------------------------------------------------------------
    // 材料・割付材
    // -------------------------------------------------------------------

    public static string Materials(LayoutMasters masters)
    {
        var text = new StringBuilder();
        // These header spellings are the keys ReadMaterials looks up, so renaming one stops files
        // written here from reading back.
        Row(text, "コード", "工種", "分類", "名前", "規格", "単位", "単価", "丸め単位", "丸め方", "メモ");
        foreach (var material in masters.Materials)
            Row(text, material.Code, material.Trade, material.Category, material.Name,
                material.Spec, material.UnitName,
                material.Price.ToString("0.####", CultureInfo.InvariantCulture),
                Qty.Format(material.RoundUnit), MasterNames.Of(material.RoundMode), material.Memo);
        return text.ToString();
    }

    public static CsvReport ReadMaterials(LayoutMasters masters, string text)
    {
        var report = new CsvReport();
        // No required columns are passed, so any header row passes here and the code-or-name check
        // below decides whether the file fits.
        var table = Table.Parse(text, report);
        if (table is null) return report;
        if (!table.Has("コード") && !table.Has("名前"))
        {
            // 別の CSV を読み込んだときに、材料を全部「見つかりません」にしない
            report.Errors.Add("見出しに「コード」か「名前」がありません（材料の CSV ではないようです）。");
            return report;
        }

        foreach (var (row, line) in table.Rows)
        {
            var code = table.Get(row, "コード");
            var trade = table.Get(row, "工種");
            var category = table.Get(row, "分類");
            var name = table.Get(row, "名前");
            var spec = table.Get(row, "規格");

            // A code match wins; the four-part key decides only when the code is empty or unknown.
            var material = Find(masters, code, trade, category, name, spec);
            if (material is null)
            {
                // An unmatched row needs a name to become a new material; nameless rows are
                // reported with their record number and counted as skipped.
                if (name.Length == 0)
                {
                    report.Errors.Add($"{line} 行目：名前が空です。");
                    report.Skipped++;
                    continue;
                }
                // Fields the file lacks keep the Material defaults, such as unit m2 and price 0;
                // an empty code is filled later by Renumber.
                material = new Material
                {
                    Id = StableId.From("material", $"{trade}/{category}/{name}/{spec}"),
                    Code = code,
                    Trade = trade,
                    Category = category,
                    Name = name,
                    Spec = spec,
                };
                // 新規ID：既存ルールの参照先と被らせないための最終手段
                if (masters.Materials.Any(m => m.Id == material.Id))
                    material.Id = Guid.NewGuid();
                masters.Materials.Add(material);
                report.Added++;
            }
            else
            {
                // Each identity field is overwritten only when its column exists, so a file
                // without 規格 leaves specs alone; a present but blank cell clears the field, except
                // for the name.
                if (table.Has("工種")) material.Trade = trade;
                if (table.Has("分類")) material.Category = category;
                if (table.Has("名前") && name.Length > 0) material.Name = name;   // 空欄は据え置き
                if (table.Has("規格")) material.Spec = spec;
                report.Updated++;
            }
            // These apply to new and matched rows alike, so a row matched by the four-part key can
            // also change a material's code.
            if (table.Has("コード") && code.Length > 0) material.Code = code;
            if (table.Has("単位")) material.UnitName = table.Get(row, "単位");
            // Unparseable price text becomes 0 rather than an error.
            if (table.Has("単価")) material.Price = (decimal)Num(table.Get(row, "単価"), 0);
            if (table.Has("丸め単位")) material.RoundUnit = Num(table.Get(row, "丸め単位"), 0);
            if (table.Has("丸め方")) material.RoundMode = MasterNames.Round(table.Get(row, "丸め方"));
            if (table.Has("メモ")) material.Memo = table.Get(row, "メモ");
        }
        // Runs once after all rows, so codes given in the file are already in place before free
        // numbers are picked.
        Renumber(masters);
        return report;
    }

    private static Material? Find(LayoutMasters masters, string code, string trade,
        string category, string name, string spec)
    {
        if (code.Length > 0)
            if (masters.Materials.FirstOrDefault(m => m.Code == code) is { } byCode)
                return byCode;
        return masters.Materials.FirstOrDefault(m => m.Trade == trade && m.Category == category
            && m.Name == name && m.Spec == spec);
    }

    /// <summary>新しく増えた材料・空だったコードに、続きの番号を振る。</summary>
    private static void Renumber(LayoutMasters masters)
    {
        // next is never reset, so numbers rise along the list: with 0001 and 0003 taken and two
        // blank codes, the first gets 0002 and the second skips 0003 to get 0004.
        var next = 1;
        foreach (var material in masters.Materials)
        {
            if (material.Code.Length > 0) continue;
            while (masters.Materials.Any(m => m.Code == $"{next:D4}")) next++;
            material.Code = $"{next:D4}";
        }
    }

    /// <summary>
    /// Thousands separators are removed after normalizing, so "1,200" parses as 1200; any failure
    /// returns fallback.
    /// </summary>
    private static double Num(string text, double fallback) =>
        double.TryParse(Formula.FormulaEvaluator.NormalizeFullWidth(text ?? "").Trim().Replace(",", ""),
            NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : fallback;

    private static void Row(StringBuilder text, params string[] cells) =>
        text.AppendLine(string.Join(",", cells.Select(Quote)));

    /// <summary>
    /// A cell containing a comma, double quote or line feed is quoted with inner quotes doubled:
    /// 5"x becomes "5""x".
    /// </summary>
    private static string Quote(string cell)
    {
        cell ??= "";
        return cell.Contains(',') || cell.Contains('"') || cell.Contains('\n')
            ? "\"" + cell.Replace("\"", "\"\"") + "\""
            : cell;
    }

    // -------------------------------------------------------------------
    // 表を読む（見出し名で列を引く。順番・抜け・余計な列を許す）
    // -------------------------------------------------------------------

    private sealed class Table
    {
        /// <summary>
        /// Holds each row's cells with its record number counting the header as 1; a quoted line
        /// break does not advance it.
        /// </summary>
        public List<(string[] Row, int Line)> Rows { get; } = new();
        /// <summary>
        /// Trimmed header name to column index; blank headers are left out and the first of
        /// duplicate names wins.
        /// </summary>
        private readonly Dictionary<string, int> _columns = new();

        public bool Has(string column) => _columns.ContainsKey(column);

        public string Get(string[] row, string column) =>
            _columns.TryGetValue(column, out var i) && i < row.Length ? row[i].Trim() : "";

        public static Table? Parse(string text, CsvReport report, params string[] required)
        {
            var all = Read(text);
            if (all.Count == 0)
            {
                report.Errors.Add("中身がありません。");
                return null;
            }
            var table = new Table();
            for (var i = 0; i < all[0].Length; i++)
            {
                // Stripping the byte-order mark lets the first header match in files saved with
                // one.
                var key = all[0][i].Trim().TrimStart('\uFEFF');
                if (key.Length > 0) table._columns.TryAdd(key, i);
            }
            var missing = required.Where(c => !table._columns.ContainsKey(c)).ToList();
            if (missing.Count > 0)
            {
                report.Errors.Add($"見出しに「{string.Join("」「", missing)}」がありません（この表の CSV ではないようです）。");
                return null;
            }
            for (var line = 1; line < all.Count; line++)
                if (!all[line].All(c => c.Trim().Length == 0))
                    table.Rows.Add((all[line], line + 1));
            return table;
        }

        private static List<string[]> Read(string text)
        {
            var rows = new List<string[]>();
            var cells = new List<string>();
            var cell = new StringBuilder();
            var quoted = false;
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (quoted)
                {
                    if (c == '"')
                    {
                        // Inside quotes a doubled quote yields one literal quote; a single quote
                        // ends quoting, and following characters still go into the same cell.
                        if (i + 1 < text.Length && text[i + 1] == '"') { cell.Append('"'); i++; }
                        else quoted = false;
                    }
                    else cell.Append(c);
                    continue;
                }
                switch (c)
                {
                    case '"': quoted = true; break;
                    case ',': cells.Add(cell.ToString()); cell.Clear(); break;
                    case '\n': cells.Add(cell.ToString()); cell.Clear(); rows.Add(cells.ToArray()); cells.Clear(); break;
                    // Dropping carriage returns outside quotes makes CRLF and LF endings read
                    // alike.
                    case '\r': break;
                    default: cell.Append(c); break;
                }
            }
            // Keeps a last row that has no trailing line feed; empty text gives no rows, which
            // Parse reports.
            if (cell.Length > 0 || cells.Count > 0) { cells.Add(cell.ToString()); rows.Add(cells.ToArray()); }
            return rows;
        }
    }
}
