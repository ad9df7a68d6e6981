/*
 * Saves and loads a project as a ZIP archive. The archive holds one indented JSON entry and one
 * uncompressed PDF entry for each drawing that has bytes. Save writes the whole archive to a .tmp
 * file beside the target and only then moves it over the target, so a write that fails leaves the
 * old file as it was. Load reads the JSON, rejects newer format versions, reattaches the PDFs by
 * drawing id and calls Sketches.Rebuild before returning.
 */
using System.IO.Compression;
using System.Text.Json;

namespace LayoutHelper.Layout;

/// <summary>
/// 物件ファイルの入出力。
///
/// 物件ファイルはZIPで、物件のJSONと設計図のPDFが中に入っている。
/// </summary>
public static class LayoutProjectStore
{
    public const string Extension = ".lhp";

    private const string ProjectEntry = "project.json";
    private const string DrawingFolder = "drawings/";

    /// <summary>
    /// Writes enums as names and leaves out nulls. Relaxed escaping keeps non-ASCII text such as
    /// Japanese unescaped.
    /// </summary>
    private static JsonSerializerOptions Options => new()
    {
        WriteIndented = true,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() },
    };

    /// <summary>一時ファイルに書いてから置き換えて保存する。</summary>
    public static void Save(LayoutProject project, string path, Action<string>? beforeReplace = null)
    {
        var temporary = path + ".tmp";
        WriteTo(project, temporary);
        // The hook runs only when a file already exists at the target, just before it is
        // overwritten.
        if (File.Exists(path)) beforeReplace?.Invoke(path);
        File.Move(temporary, path, overwrite: true);
    }

    public static string ToJson(LayoutProject project)
        => JsonSerializer.Serialize(project, Options);

    private static void WriteTo(LayoutProject project, string path)
    {
        using var stream = File.Create(path);
        using var zip = new ZipArchive(stream, ZipArchiveMode.Create);
        // The writer is disposed before any drawing entry is created, because a Create-mode
        // archive allows only one open entry at a time.
        using (var writer = new StreamWriter(zip.CreateEntry(ProjectEntry, CompressionLevel.Optimal).Open()))
            writer.Write(ToJson(project));
        foreach (var drawing in project.Drawings)
        {
            if (drawing.PdfBytes is null) continue;
            using var entry = zip.CreateEntry($"{DrawingFolder}{drawing.Id}.pdf", CompressionLevel.NoCompression).Open();
            entry.Write(drawing.PdfBytes);
        }
    }

    public static LayoutProject Load(string path)
    {
        using var stream = File.OpenRead(path);
        using var zip = new ZipArchive(stream, ZipArchiveMode.Read);

        LayoutProject project;
        using (var reader = new StreamReader((zip.GetEntry(ProjectEntry)
            ?? throw new InvalidDataException("物件ファイルの中身が見つかりません。")).Open()))
            project = JsonSerializer.Deserialize<LayoutProject>(reader.ReadToEnd(), Options)
                ?? throw new InvalidDataException("物件ファイルを読めませんでした。");

        // The version is checked after deserializing, so a newer file still has to parse as JSON
        // before this message can appear.
        if (project.FormatVersion > LayoutProject.CurrentFormatVersion)
            throw new InvalidDataException("この物件ファイルは新しい版の建築割付ヘルパーで作られています。アプリを更新してから開いてください。");

        foreach (var drawing in project.Drawings)
        {
            var entry = zip.GetEntry($"{DrawingFolder}{drawing.Id}.pdf");
            // A drawing with no PDF entry keeps whatever PdfBytes the JSON gave it.
            if (entry is null) continue;
            using var source = entry.Open();
            using var copy = new MemoryStream();
            source.CopyTo(copy);
            drawing.PdfBytes = copy.ToArray();
        }
        Sketches.Rebuild(project);
        return project;
    }
}
