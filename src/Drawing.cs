using System.Text.Json.Serialization;

namespace LayoutHelper.Layout;

/// <summary>Načtený výkres; kalibrace se vede per strana.</summary>
public sealed class Drawing
{
    /// <summary>Vlastní identita výkresu, nezávislá na cestě souboru a na pořadí v projektu.</summary>
    public Guid Id { get; set; } = Guid.NewGuid();

    public string Name { get; set; } = "";
    /// <summary>
    /// Stored path only. The PDF content itself must be reloaded into PdfBytes after
    /// deserialisation.
    /// </summary>
    public string SourcePath { get; set; } = "";

    /// <summary>Obsah PDF držený jen v paměti; neukládá se.</summary>
    [JsonIgnore] public byte[]? PdfBytes { get; set; }

    /// <summary>
    /// Keyed by page number. Pages never calibrated have no entry.
    /// </summary>
    public Dictionary<int, PageCalibration> Pages { get; set; } = new();

    /// <summary>Zkušební strana výkresu.</summary>
    public int? TrialPage { get; set; }

    public PageCalibration Calibration(int page)
    {
        // A missing page gets an entry stored right away, so changes to the returned object
        // persist and are serialised. Even a plain read adds an entry.
        if (!Pages.TryGetValue(page, out var c)) Pages[page] = c = new PageCalibration();
        return c;
    }

    public override string ToString() => Name;
}
