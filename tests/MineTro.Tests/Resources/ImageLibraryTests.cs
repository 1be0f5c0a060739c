/*
 * Builds image libraries in memory as zip and gzip-compressed tar archives with a plist catalogue
 * and checks that Images.Load keys catalogued images by localized category path, repeats an image
 * under each of its other categories and, without a catalogue, keys images by entry path. It also
 * reads the embedded libraries and parses a string table with StringDict.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.Zip;
using MineTro.Resources;
using Xunit;

namespace MineTro.Tests.Resources
{
    public class ImageLibraryTests
    {
        /// <summary>
        /// Encodes a blank 8 by 8 bitmap as PNG bytes for the archive entries.
        /// </summary>
        static byte[] Png()
        {
            using (var bmp = new System.Drawing.Bitmap(8, 8))
            using (var ms = new MemoryStream())
            {
                bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// One catalogue entry: the image path, the keywords "kw" and an empty one, and an optional
        /// other category.
        /// </summary>
        static string Image(string path, string other)
        {
            return "<dict><key>ImageFilePath</key><string>" + path + "</string><key>Keywords</key><array><string>kw</string><string></string></array>"
                + "<key>OtherCategories</key><array>" + (other == null ? "" : "<string>" + other + "</string>") + "</array></dict>";
        }

        // "flags" and "shapes/basic" are keys of the shipped GraphicCategories table.
        const string Catalogue = "<?xml version=\"1.0\"?><plist version=\"1.0\"><dict><key>Categories</key><array>"
            + "<dict><key>CategoryName</key><string>flags</string><key>Graphics</key><array>" + "{0}" + "</array><key>SubCategories</key><array/></dict>"
            + "<dict><key>CategoryName</key><string>shapes</string><key>Graphics</key><array/><key>SubCategories</key><array>"
            + "<dict><key>CategoryName</key><string>basic</string><key>Graphics</key><array>" + "{1}" + "</array></dict></array></dict>"
            + "</array></dict></plist>";

        /// <summary>
        /// Five entries under "Lib/": the catalogue named plistName, two catalogued PNGs, an
        /// uncatalogued PNG and a text file; Box also lists "flags" as an other category.
        /// </summary>
        static Dictionary<string, byte[]> Entries(string plistName)
        {
            return new Dictionary<string, byte[]>
            {
                { "Lib/" + plistName, Encoding.UTF8.GetBytes(string.Format(Catalogue, Image("flags/flag_red.png", null), Image("shapes/basic/Box.png", "flags"))) },
                { "Lib/flags/flag_red.png", Png() },
                { "Lib/shapes/basic/Box.png", Png() },
                { "Lib/uncatalogued.png", Png() },
                { "Lib/readme.txt", Encoding.UTF8.GetBytes("not an image") },
            };
        }

        static MemoryStream Zip(Dictionary<string, byte[]> entries)
        {
            var ms = new MemoryStream();
            // IsStreamOwner false keeps ms open when disposing the zip stream, which writes the
            // zip's central directory; the position is then reset so Load reads from the start.
            using (var zip = new ZipOutputStream(ms) { IsStreamOwner = false })
                foreach (var e in entries)
                {
                    zip.PutNextEntry(new ZipEntry(e.Key));
                    zip.Write(e.Value, 0, e.Value.Length);
                }
            ms.Position = 0;
            return ms;
        }

        static MemoryStream TarGz(Dictionary<string, byte[]> entries)
        {
            var ms = new MemoryStream();
            // Disposing tar and then gz flushes both, while IsStreamOwner false leaves ms open.
            using (var gz = new GZipOutputStream(ms) { IsStreamOwner = false })
            using (var tar = new TarOutputStream(gz, Encoding.UTF8))
                foreach (var e in entries)
                {
                    TarEntry te = TarEntry.CreateTarEntry(e.Key);
                    // A tar header needs the entry size before the data is written; CloseEntry
                    // pads the entry to a full block.
                    te.Size = e.Value.Length;
                    tar.PutNextEntry(te);
                    tar.Write(e.Value, 0, e.Value.Length);
                    tar.CloseEntry();
                }
            ms.Position = 0;
            return ms;
        }

        [Fact]
        public void ArchivesLoadIntoLocalizedCategoriesFromTheirCatalogue()
        {
            // The tar catalogue's name differs in case: it is found all the same.
            var zip = Images.Load(Zip(Entries("metaData.plist")), Images.ArchiveFormat.Zip, false);
            var tgz = Images.Load(TarGz(Entries("METADATA.PLIST")), Images.ArchiveFormat.TGz, false);
            // A catalogue at the archive's root finds its images too.
            var atRoot = Entries("metaData.plist").ToDictionary(e => e.Key.Substring("Lib/".Length), e => e.Value);
            var rootZip = Images.Load(Zip(atRoot), Images.ArchiveFormat.Zip, false);
            var rootTgz = Images.Load(TarGz(atRoot), Images.ArchiveFormat.TGz, false);
            foreach (var lib in new[] { zip, tgz, rootZip, rootTgz })
            {
                // Only catalogued images, under their localized folder path (one '/' a part), and
                // again under each of their other categories.
                Assert.Equal(new[] { "Flags/Box", "Flags/flag_red", "Shapes/Basic shapes/Box" }, lib.Keys.OrderBy(k => k, StringComparer.Ordinal));
                Assert.Same(lib["Flags/Box"], lib["Shapes/Basic shapes/Box"]);
                LibImage red = lib["Flags/flag_red"];
                Assert.Equal("Red flag", red.FriendlyName);
                // The empty keyword is dropped, leaving only "kw".
                Assert.Equal(new[] { "kw" }, red.Keywords);
                Assert.NotNull(red.Image);
            }

            // Without a catalogue every image is kept under its entry path.
            var entries = Entries("metaData.plist");
            entries.Remove("Lib/metaData.plist");
            // With no catalogue the text file is still skipped, and the three PNGs keep their full
            // entry paths.
            var plain = Images.Load(Zip(entries), Images.ArchiveFormat.Zip, false);
            Assert.Equal(new[] { "Lib/flags/flag_red.png", "Lib/shapes/basic/Box.png", "Lib/uncatalogued.png" }, plain.Keys.OrderBy(k => k, StringComparer.Ordinal));
        }

        [Fact]
        public void EmbeddedLibrariesLoad()
        {
            LibImage flag = Images.Adornments["Flags/flag_red"];
            Assert.Equal("Red flag", flag.FriendlyName);
            Assert.NotNull(flag.Image);
            // The same object is found under two categories, as in the archive test.
            Assert.Same(Images.Adornments["Symbols/star"], Images.Adornments["Flags/star"]);
            Assert.NotNull(Images.GraphicsLibrary["Shapes/Basic shapes/square"].Image);
            Assert.Equal("Left arrow", Images.GraphicsLibrary["Arrows/arrow_left"].FriendlyName);
        }

        [Fact]
        public void StringTableReadsEscapesAndSkipsComments()
        {
            // The table holds a block comment, a line comment, \U escapes, escaped quotes and a
            // backslash, a repeated key, and a last value ending in a backslash with no closing
            // quote or semicolon.
            string table = "/* comment */\n"
                + "// \"commented\" = \"out\";\n"
                + "\"caf\\\\U00e9\" = \"Caf\\\\U00c9\";\n"
                + "  \"say \\\"hi\\\"\" = \"a\\\\b\";\n"
                + "\"dup\" = \"first\";\n"
                + "\"dup\" = \"second\";\n"
                + "\"end\" = \"x\\";
            var dict = new StringDict(new MemoryStream(Encoding.UTF8.GetBytes(table)));
            // \U escapes in keys and values are read as the code points they name.
            Assert.Equal("Caf\u00c9", dict["caf\u00e9"]);
            Assert.Equal("a\\b", dict["say \"hi\""]);
            // A repeated key keeps its last value.
            Assert.Equal("second", dict["dup"]);
            Assert.False(dict.ContainsKey("commented"));
            Assert.Equal("x\\", dict["end"]);
            // A missing key yields null instead of throwing.
            Assert.Null(dict["missing"]);
        }
    }
}
