/*
 * Holds counters and error messages from one CSV import and turns the counts into a one-line
 * summary.
 */
namespace LayoutHelper.Layout;

/// <summary>CSV の取り込み結果。追加・更新・読めなかった行。</summary>
public sealed class CsvReport
{
    public int Added { get; set; }
    public int Updated { get; set; }
    public int Skipped { get; set; }
    public List<string> Errors { get; } = [];

    public string Summary => $"追加 {Added} 件／更新 {Updated} 件"
        + (Skipped > 0 ? $"／読めなかった行 {Skipped} 件" : "");
}
