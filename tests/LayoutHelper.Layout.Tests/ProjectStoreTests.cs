/*
 * Tests LayoutProjectStore's project files. A round trip must keep settings, surfaces, layer
 * overrides, holes, drawings with their PDF bytes and page calibration, and must give the same
 * expansion lines. Loading must throw InvalidDataException for a file with a higher format version
 * and for a zip archive that lacks the project entry. Each test instance writes into its own
 * temporary folder, which Dispose deletes with everything in it.
 */
using System.IO.Compression;
using static LayoutHelper.Layout.Tests.Fixtures;

namespace LayoutHelper.Layout.Tests;

public sealed class ProjectStoreTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets its own folder with the
    /// "lhp-" prefix.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("lhp-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>
    /// Builds a path in the test folder that ends in the store's own file extension.
    /// </summary>
    private string PathOf(string name) => Path.Combine(_folder, name + LayoutProjectStore.Extension);

    [Fact]
    public void SaveAndLoad_GiveBackTheProjectItsPdfsAndTheSameLines()
    {
        var project = LayoutProject.CreateNew();
        project.Info.Name = "テスト邸";
        project.Settings.ReuseOffcutsAcrossSurfaces = true;
        var wall = WallWithDoor(project);
        wall.Layers[0].EditSpec(Master(project, Library.GypsumBoard), s => s.PieceWidth = 600);
        var drawing = new Drawing { Name = "平面図", PdfBytes = [1, 2, 3, 4] };
        // Calibrates page 2: a 100-point reference measured as 5000 mm gives 50 mm per point,
        // which is checked after loading.
        drawing.Calibration(2).RefX = new ReferenceDimension(new Pt(0, 0), new Pt(100, 0), 5000);
        project.Drawings.Add(drawing);
        var path = PathOf("a");
        // Set by the callback that Save receives, which is expected to report the path of a file
        // being overwritten.
        string? replaced = null;

        LayoutProjectStore.Save(project, path);
        // The second save goes to an existing file, so the callback is invoked with that path.
        LayoutProjectStore.Save(project, path, old => replaced = old);
        var loaded = LayoutProjectStore.Load(path);

        Assert.Equal(path, replaced);
        Assert.Equal("テスト邸", loaded.Info.Name);
        Assert.True(loaded.Settings.ReuseOffcutsAcrossSurfaces);
        var back = Assert.Single(loaded.Surfaces);
        Assert.Equal(wall.Id, back.Id);
        Assert.Equal(wall.Outline, back.Outline);
        Assert.Equal(wall.Layers[0].Id, back.Layers[0].Id);
        Assert.Equal(600, back.Layers[0].SpecOverride!.PieceWidth);
        Assert.Equal(wall.Holes[0].Outline, back.Holes[0].Outline);
        Assert.Equal([1, 2, 3, 4], loaded.Drawings[0].PdfBytes!);
        Assert.Equal(50, loaded.Drawings[0].Pages[2].MmPerPointX);
        // The original and the loaded project must expand to the same lines, compared through
        // their text form.
        Assert.Equal(ProjectExpansion.Expand(project).Lines.Select(l => l.ToString()),
            ProjectExpansion.Expand(loaded).Lines.Select(l => l.ToString()));
        // The JSON writes the layout kind as its name, not as a number.
        Assert.Contains("\"Kind\": \"Panel\"", LayoutProjectStore.ToJson(loaded));
        // No .tmp file may be left beside the saved file.
        Assert.False(File.Exists(path + ".tmp"));
    }

    [Fact]
    public void Load_RefusesNewerOrEmptyFilesAndKeepsDrawingsWithoutTheirPdf()
    {
        var newer = LayoutProject.CreateNew();
        // Save writes this version as it is, and Load must refuse it.
        newer.FormatVersion = 2;
        var path = PathOf("newer");
        LayoutProjectStore.Save(newer, path);
        Assert.Contains("新しい版", Assert.Throws<InvalidDataException>(() => LayoutProjectStore.Load(path)).Message);

        var empty = PathOf("empty");
        // A zip that opens but holds only an empty readme entry, with no project content.
        using (var zip = ZipFile.Open(empty, ZipArchiveMode.Create)) zip.CreateEntry("readme.txt");
        Assert.Equal("物件ファイルの中身が見つかりません。", Assert.Throws<InvalidDataException>(() => LayoutProjectStore.Load(empty)).Message);

        var project = LayoutProject.CreateNew();
        // A drawing whose PdfBytes is never set.
        project.Drawings.Add(new Drawing { Name = "PDF なし" });
        var bare = PathOf("bare");
        LayoutProjectStore.Save(project, bare);
        var loaded = LayoutProjectStore.Load(bare);
        Assert.Equal("PDF なし", loaded.Drawings[0].Name);
        // It loads back with its name and a null PdfBytes, and loading does not fail.
        Assert.Null(loaded.Drawings[0].PdfBytes);
    }
}
