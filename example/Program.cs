using LayoutHelper.Layout;

// A caller's use of the library: a new project, one wall with a door, one layer of gypsum board,
// the whole project expanded into detail lines and totals.
var project = LayoutProject.CreateNew();
var wall = new LayoutSurfaceItem
{
    StoreyId = project.Storeys[0].Id,
    Name = "壁1",
    Outline = [new Pt(0, 0), new Pt(3600, 0), new Pt(3600, 2400), new Pt(0, 2400)],
};
Openings.Add(wall, Openings.Default(wall));
wall.Layers.Add(new LayoutLayer { LayoutMaterialId = Library.LayoutMaterialId(Library.GypsumBoard) });
project.Surfaces.Add(wall);

var result = ProjectExpansion.Expand(project);
foreach (var line in result.Lines)
    Console.WriteLine(line);

Console.WriteLine();
foreach (var trade in MaterialTotals.ByTrade(project.Masters, result.Lines))
{
    Console.WriteLine(trade.Trade);
    foreach (var total in trade.Lines)
        Console.WriteLine($"  {total.Name} {total.Spec} {Qty.Format(total.RoundedQuantity)} {total.Unit}");
}
