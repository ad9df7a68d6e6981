using System.Collections.Generic;
using System.Text.Json;

namespace LayoutHelper.Layout;

/// <summary>
/// A single placement of leftover material on a sheet.
/// <paramref name="Owner"/> tags the project the piece belongs to.
/// </summary>
public sealed record OffcutPlacement(
    double X,
    double Y,
    double WidthMm,
    double HeightMm,
    bool Irregular,
    int Owner = 0,
    string Source = "");

/// <summary>
/// One physical sheet of the stock, carrying its leftover pieces.
/// <paramref name="Owner"/> tags the project the sheet belongs to.
/// </summary>
public sealed record OffcutSheet(List<OffcutPlacement> Pieces, int Owner = 0);

/// <summary>
/// Range of leftover material extracted after an initial cut.
/// </summary>
/// <param name="SheetWidthMm">Sheet width in millimetres.</param>
/// <param name="SheetHeightMm">Sheet height in millimetres.</param>
/// <param name="KerfMm">Saw blade thickness in millimetres.</param>
/// <param name="Sheets">All sheets with their leftover placements.</param>
public sealed record OffcutPlan(
    double SheetWidthMm,
    double SheetHeightMm,
    double KerfMm,
    List<OffcutSheet> Sheets)
{
    /// <summary>Total number of sheets that make up this plan.</summary>
    public int SheetCount => Sheets.Count;
}

/// <summary>
/// A full offcut plan bundled with the material it belongs to.
/// </summary>
/// <param name="Material">Material name.</param>
/// <param name="Plan">Leftover layout on the sheets of this material.</param>
public sealed record OffcutGroup(string Material, OffcutPlan Plan);
