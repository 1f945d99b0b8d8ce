using System.IO;
using System.Linq;
using Xunit;

namespace AlraVan.Tests
{
    public class TextureTests
    {
        [Fact]
        public void ScanDirectory_KeepsDepthAndFileLimitsAndSkipsHidden()
        {
            var dir = Path.Combine(TestEnvironment.NewProject(), "slices");
            TestEnvironment.Png(Path.Combine(dir, "a.png"), 10, 20);
            TestEnvironment.Png(Path.Combine(dir, ".hidden.png"), 1, 1);
            TestEnvironment.Png(Path.Combine(dir, ".cache", "b.png"), 1, 1);
            TestEnvironment.Png(Path.Combine(dir, "one", "c.png"), 1, 1);
            TestEnvironment.Png(Path.Combine(dir, "one", "two", "d.png"), 1, 1);
            File.WriteAllText(Path.Combine(dir, "notes.txt"), "x");

            // With depth 5 and 200 files, every visible image is found. Hidden files, anything
            // inside hidden folders and non-image files are skipped.
            var all = TextureScanner.ScanDirectory(dir, 5, 200);
            Assert.Equal(new[] { "a.png", "c.png", "d.png" }, all.Select(t => t.fileName).OrderBy(n => n));
            var a = all.Single(t => t.fileName == "a.png");
            Assert.Equal((10, 20, "a.png"), (a.width, a.height, a.relativePath));
            // relativePath uses the platform separator.
            Assert.Contains(all, t => t.relativePath == Path.Combine("one", "two", "d.png"));

            // Depth counts folders below dir: a.png is at 0, c.png at 1 and d.png at 2, so a limit
            // of 1 drops only d.png.
            Assert.Equal(new[] { "a.png", "c.png" }, TextureScanner.ScanDirectory(dir, 1, 200).Select(t => t.fileName).OrderBy(n => n));
            // The file limit caps the count. Which two files are kept is not checked.
            Assert.Equal(2, TextureScanner.ScanDirectory(dir, 5, 2).Count);
            // A missing directory yields an empty list, not an exception.
            Assert.Empty(TextureScanner.ScanDirectory(Path.Combine(dir, "missing")));
        }

        [Fact]
        public void FindTextureByName_ExactMatchBeforePartial()
        {
            var textures = new[] { "btn_close_big.png", "BTN_CLOSE.png", "icon.png" }
                .Select(n => new TextureFileInfo { fileName = n }).ToList();

            // A case-insensitive exact match on the name without extension wins, even though a
            // partial match comes first in the list.
            Assert.Equal("BTN_CLOSE.png", TextureScanner.FindTextureByName(textures, "btn_close").fileName);
            // Without an exact match, the first partial match is returned.
            Assert.Equal("btn_close_big.png", TextureScanner.FindTextureByName(textures, "close").fileName);
            Assert.Null(TextureScanner.FindTextureByName(textures, "logo"));
            // A null list gives null.
            Assert.Null(TextureScanner.FindTextureByName(null, "icon"));
        }

        [Fact]
        public void ProcessCommonTextures_ReusesCopiesAndRecordsConflicts()
        {
            var project = TestEnvironment.NewProject();
            var textures = "Assets/Gen/Textures";
            TestEnvironment.Png(Path.Combine(textures, "ui", "same.png"), 4, 4);
            TestEnvironment.Png(Path.Combine(textures, "ui", "clash.png"), 4, 4);
            var common = Path.Combine(project, "common");
            TestEnvironment.Png(Path.Combine(common, "same.png"), 4, 4);
            TestEnvironment.Png(Path.Combine(common, "clash.png"), 9, 9, padding: 3);
            TestEnvironment.Png(Path.Combine(common, "new.png"), 2, 2);

            // same.png matches the file already under ui, so its mapping points there and nothing
            // is copied. clash.png differs in size and length, so it is copied to Common and
            // listed as a conflict. new.png is simply copied. Totals: 3 files, 1 reused, 2 copied.
            var result = new CommonTextureProcessor().ProcessCommonTextures(common, textures);

            Assert.Equal((3, 1, 2), (result.TotalFiles, result.UsedExistingFiles, result.CopiedToCommon));
            // Mapping keys drop the extension.
            Assert.Equal("Assets/Gen/Textures/ui/same.png", result.TextureMappings["same"]);
            Assert.Equal("Assets/Gen/Textures/Common/new.png", result.TextureMappings["new"]);
            Assert.Equal("Assets/Gen/Textures/Common/clash.png", result.TextureMappings["clash"]);
            Assert.True(File.Exists("Assets/Gen/Textures/Common/new.png"));
            Assert.False(File.Exists("Assets/Gen/Textures/Common/same.png"));
            Assert.StartsWith("clash (", Assert.Single(result.ConflictFiles));
        }
    }
}
