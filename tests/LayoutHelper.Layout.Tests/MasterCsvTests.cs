/*
 * Checks MasterCsv reading and writing of the material master. Materials writes the CSV text, and
 * ReadMaterials merges a CSV into a master, updating matching rows, adding new ones and returning
 * a report with counts, a summary and per-row errors. The tests cover an unchanged round trip,
 * lenient number and quoting rules, rejection of a CSV from another table, and how blank codes and
 * names are handled.
 */
namespace LayoutHelper.Layout.Tests;

public class MasterCsvTests
{
    [Fact]
    public void Export_ReadBackUpdatesEveryMaterialAndAddsNothing()
    {
        var edited = Library.Create();
        var board = edited.Materials[0];
        board.Price = 1234.5m;
        board.RoundMode = RoundMode.Down;
        board.Memo = "壁用";
        var csv = MasterCsv.Materials(edited);

        var masters = Library.Create();
        // The CSV is read into a fresh library that has the same ids and codes, so all 30 rows
        // update and none are added.
        var report = MasterCsv.ReadMaterials(masters, csv);

        Assert.Equal("追加 0 件／更新 30 件", report.Summary);
        Assert.Empty(report.Errors);
        Assert.Equal(30, masters.Materials.Count);
        Assert.Equal((1234.5m, RoundMode.Down, "壁用"), (masters.Materials[0].Price, masters.Materials[0].RoundMode, masters.Materials[0].Memo));
        // Exporting again reproduces the same text, so nothing is lost or reordered in a round
        // trip.
        Assert.Equal(csv, MasterCsv.Materials(masters));
    }

    [Fact]
    public void Read_TakesFullWidthDigitsThousandsCommasAndQuotedCells()
    {
        var masters = new LayoutMasters();
        // The header starts with a BOM, and one row mixes a full-width comma and full-width digits
        // (１，２００ becomes 1200, ０．５ becomes 0.5), a comma inside a quoted cell, and quotes escaped
        // by doubling them.
        var csv = "\uFEFFコード,名前,規格,単価,丸め単位,丸め方,メモ\r\n"
                + "A1,\"ボード,特\",,\"１，２００\",０．５,切上げ,\"言う \"\"はい\"\"\"\r\n"
                + "A2,ビス,,\"1,200.5\",,ない方,\r\n";

        var report = MasterCsv.ReadMaterials(masters, csv);

        Assert.Equal(2, report.Added);
        var (first, second) = (masters.Materials[0], masters.Materials[1]);
        Assert.Equal(("ボード,特", 1200m, 0.5, RoundMode.Up, "言う \"はい\""),
            (first.Name, first.Price, first.RoundUnit, first.RoundMode, first.Memo));
        Assert.Equal((1200.5m, RoundMode.None), (second.Price, second.RoundMode));   // unknown names read as the first choice

        var again = new LayoutMasters();
        // Export quotes the comma and the quotes again, so reading it back gives the same name and
        // memo.
        MasterCsv.ReadMaterials(again, MasterCsv.Materials(masters));
        Assert.Equal(("ボード,特", "言う \"はい\""), (again.Materials[0].Name, again.Materials[0].Memo));
    }

    [Fact]
    public void Read_RefusesOtherTablesAndSkipsRowsWithoutAName()
    {
        var masters = Library.Create();

        // A header with neither a code nor a name column is refused outright with a single error.
        var other = MasterCsv.ReadMaterials(masters, "品名,数量\nボード,3\n");
        Assert.Equal("見出しに「コード」か「名前」がありません（材料の CSV ではないようです）。", Assert.Single(other.Errors));
        Assert.Equal("中身がありません。", Assert.Single(MasterCsv.ReadMaterials(masters, "").Errors));

        var report = MasterCsv.ReadMaterials(masters, "コード,工種,名前\n9999,内装工事,\n,,\n,内装工事,新しい材料\n0001,,\n");
        Assert.Equal("追加 1 件／更新 1 件／読めなかった行 1 件", report.Summary);
        Assert.Equal("2 行目：名前が空です。", Assert.Single(report.Errors));
        var added = masters.Materials[^1];
        Assert.Equal(("新しい材料", "0031"), (added.Name, added.Code));   // a blank code takes the next free number
        // The blank trade cell overwrites the trade with "", while a blank name keeps the existing
        // name. A blank name only fails on a row that would add a material.
        Assert.Equal(("", "石膏ボード"), (masters.Materials[0].Trade, masters.Materials[0].Name));   // a blank name stays
    }
}
