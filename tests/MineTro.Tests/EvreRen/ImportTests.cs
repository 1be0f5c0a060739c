/*
 * Tests the importer plugin for .nmind packages. A document saved by the program must come back
 * through it with its maps, text styling, branch kinds, notes, hyperlinks, boundaries, link lines,
 * task fields and background image, and the importer claims only packages with an accepted
 * version. xunit makes a new instance for each test, so the constructor gives every test its own
 * temp folder and Dispose deletes it afterwards. Layout flattens a map's geometry into one string,
 * so the whole layout is compared in a single assertion.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using MineTro.Data;
using MineTro.Utils.IO.Compression;
using MineTro.Utils.Logging;
using PowerGui.Text;
using Xunit;
using Importer = global::EvreRen.ImportEvreRen;

namespace MineTro.Tests.EvreRen
{
    public class ImportTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "EvreRenTests_" + Path.GetRandomFileName());

        public ImportTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private static string Text(NMMapBranch branch)
        {
            return branch.EnclosedTextArea.Text.String;
        }

        /// <summary>Each branch in tree order with its shape's and its text's bounds.</summary>
        private static string Layout(NMMap map)
        {
            // Bounds are joined through their ToString, so any moved or resized shape or text area
            // changes the string.
            return string.Join("; ", map.AllBranches(false).Select(b => Text(b) + b.MainGraphic.Bounds + b.EnclosedTextArea.Bounds));
        }

        /// <summary>
        /// Asserts the importer claims the file before importing, and collects every reported
        /// progress percentage into the caller's list.
        /// </summary>
        private static NMMapsDoc Open(string file, List<int> progress)
        {
            Importer import = new Importer();
            Assert.True(import.CanImportDocument(file));
            import.ImportProgressChanged += (s, e) => progress.Add(e.ProgressPercentage);
            return import.ImportDocument(file);
        }

        [Fact]
        public void SavedDocumentOpensThroughImporterWithWhatWasSet()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            NMMap map = doc.Maps[0];
            map.MapName = "First";
            doc.AddDefaultMap().MapName = "Second";
            NMMapBranch root = map.Root;
            root.EnclosedTextArea.Text.String = "Plan";
            Document rootText = root.EnclosedTextArea.Text.Text;
            // The bold and the colour cover the first two characters, "Pl" of "Plan"; offset 3
            // below stays plain.
            rootText.SetTextStyle(0, 2, StyleFlag.Bold, true);
            rootText.SetTextStyle(0, 2, StyleFlag.ForeColor, Color.FromArgb(255, 200, 0, 0));
            NMMapBranch oval = root.CreateChild(GRAPHIC_CLASS.OVAL);
            oval.EnclosedTextArea.Text.String = "Oval";
            NMMapBranch line = root.CreateChild(GRAPHIC_CLASS.LINE);
            line.EnclosedTextArea.Text.String = "Line";
            oval.CreateChild(GRAPHIC_CLASS.FLEXIBRANCH).EnclosedTextArea.Text.String = "Flexi";
            NMAttachedText note = new NMAttachedText();
            // The note is added before its text is set, so the saved note must carry the later
            // text.
            oval.BranchNotes.Add(note);
            note.Text.String = "a note";
            oval.CreateHyperlinkUrl("http://example.org/page");
            line.HasBoundary = true;
            line.BoundarySettings.LineWidth = 3f;
            map.CreateLinkLine(oval.MainGraphic, line.MainGraphic);
            oval.Priority = 2;
            oval.PercentageComplete = 40f;
            oval.StartDate = new DateTime(2024, 3, 1, 9, 0, 0);
            // One blue pixel makes the check read pixel data, not only the size.
            Bitmap background = new Bitmap(6, 4);
            background.SetPixel(1, 1, Color.Blue);
            doc.BackgroundSettings.Image = background;
            string file = Path.Combine(_dir, "plan.nmind");
            doc.Save(file, true);
            // The layout is captured from the original map after saving, for comparison with the
            // imported one.
            string layout = Layout(map);

            List<int> progress = new List<int>();
            NMMapsDoc opened = Open(file, progress);

            // The reported progress must reach 100.
            Assert.Contains(100, progress);
            Assert.Equal(file, opened.Filename);
            // An equal string means every branch shape and text area kept its exact bounds and
            // tree order.
            Assert.Equal(layout, Layout(opened.Maps[0]));
            Assert.Equal(new[] { "First", "Second" }, new[] { opened.Maps[0].MapName, opened.Maps[1].MapName });
            NMMapBranch root2 = opened.Maps[0].Root;
            Assert.Equal("Plan", Text(root2));
            TextStyle bold = new TextStyle(root2.EnclosedTextArea.Text.Text.TextStyle.GetAttributes(0).ToHashtable());
            TextStyle plain = new TextStyle(root2.EnclosedTextArea.Text.Text.TextStyle.GetAttributes(3).ToHashtable());
            Assert.True(bold.Bold);
            Assert.Equal(Color.FromArgb(255, 200, 0, 0).ToArgb(), bold.ForeColor.ToArgb());
            Assert.False(plain.Bold);
            // Children keep creation order: Oval first, Line second.
            NMMapBranch oval2 = root2.Children[0], line2 = root2.Children[1];
            Assert.Equal(new[] { "Oval", "Line", "Flexi" }, new[] { Text(oval2), Text(line2), Text(oval2.Children[0]) });
            // Flexi is the first child of the first child, hence "1.1".
            Assert.Equal("1.1", oval2.Children[0].OutlineNumber);
            Assert.Equal(new[] { GRAPHIC_CLASS.OVAL, GRAPHIC_CLASS.LINE, GRAPHIC_CLASS.FLEXIBRANCH },
                new[] { oval2.BranchType, line2.BranchType, oval2.Children[0].BranchType });
            Assert.Equal("a note", oval2.BranchNotes[0].Text.String);
            Assert.Equal(NMHyperlinkLinkType.Url, oval2.Hyperlinks[0].LinkType);
            Assert.Equal("http://example.org/page", oval2.Hyperlinks[0].LinkUrl);
            Assert.True(line2.HasBoundary);
            Assert.Equal(3f, line2.BoundarySettings.LineWidth);
            Assert.Single(opened.Maps[0].LinkLines);
            Assert.Same(oval2.MainGraphic, opened.Maps[0].LinkLines[0].StartGraphic);
            Assert.Same(line2.MainGraphic, opened.Maps[0].LinkLines[0].EndGraphic);
            Assert.Equal(2, oval2.Priority);
            Assert.Equal(40f, oval2.PercentageComplete);
            Assert.Equal(new DateTime(2024, 3, 1, 9, 0, 0), oval2.StartDate);
            // The cast allows GetPixel on the imported image.
            Bitmap background2 = (Bitmap)opened.BackgroundSettings.Image;
            Assert.Equal(new Size(6, 4), background2.Size);
            Assert.Equal(Color.Blue.ToArgb(), background2.GetPixel(1, 1).ToArgb());
        }

        [Theory]
        [InlineData(null, false)]
        [InlineData("3.0", false)]
        [InlineData("4.1", true)]
        public void OnlyPackagesOfVersion4Or41AreClaimed(string version, bool claimed)
        {
            string file = Path.Combine(_dir, "doc.nmind");
            if (version == null)
                File.WriteAllText(file, "just text, no package");
            else
            {
                // Builds a package folder with MineTro/fileVersion.txt holding the version and a
                // minimal Contents.xml, then compresses it as tar.gz under the .nmind name.
                string content = Path.Combine(_dir, "content");
                Directory.CreateDirectory(Path.Combine(content, "MineTro"));
                File.WriteAllText(Path.Combine(content, "MineTro/fileVersion.txt"), version);
                File.WriteAllText(Path.Combine(content, "MineTro/Contents.xml"), "<NMMapsDoc/>");
                using (Stream s = File.Create(file)) TarGz.Compress(content, s);
            }
            // With null the file is plain text rather than an archive and is refused; a
            // well-formed package of version 3.0 is also refused, while 4.1 is claimed.
            Assert.Equal(claimed, new Importer().CanImportDocument(file));
        }
    }
}
