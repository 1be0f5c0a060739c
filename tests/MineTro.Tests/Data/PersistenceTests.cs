/*
 * Checks that map content survives three persistence routes: the XML copy used for the clipboard,
 * a branch turned into a map of its own, and saving a document to a file and opening it again.
 * Each test builds a document in memory with MapTests.Child, sends it through one route and
 * compares the result field by field. The MineTro.Data collection keeps these tests from running
 * alongside the other classes in that collection, which matters because the file test changes the
 * shared NMPreferences instance and restores it in finally.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using MineTro.Data;
using MineTro.Data.Graphics;
using MineTro.Utils;
using MineTro.Utils.Logging;
using PowerGui.Text;
using Xunit;

namespace MineTro.Tests.Data
{
    [Collection("MineTro.Data")]
    public class PersistenceTests
    {
        private static bool IsBold(Document text, int offset)
        {
            // The static Equals against a boxed true makes a missing or null attribute count as
            // not bold instead of throwing.
            return Equals(text.TextStyle.GetAttributes(offset).Attributes[StyleFlag.Bold], true);
        }

        [Fact]
        public void ClipboardCopyOfBranchKeepsTextLinksNotesConnectionsAndImage()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            NMMapBranch root = doc.Maps[0].Root;
            NMMapBranch a = MapTests.Child(root, "Bold text");
            // Bolds 4 characters from offset 5, the word "text" in "Bold text"; offset 6 below
            // lies inside that run and offset 1 outside it.
            a.EnclosedTextArea.Text.Text.ApplyTextStyles(5, 4, new TextStyle { Bold = true }.ToHashtable(StyleFlag.Bold));
            a.CreateHyperlinkUrl("http://example.com/");
            NMAttachedText note = new NMAttachedText();
            note.Text.String = "Note";
            a.BranchNotes.Add(note);
            a.EnclosedImage = new NMImage { Image = new Bitmap(8, 6) };
            a.ConnectionGraphic.Style = ConnectionStyle.Arc;
            NMMapBranch a1 = MapTests.Child(a, "Sub");
            a1.ConnectionGraphic.SideToParent = ConnectionSide.Top;
            NMMapBranch a11 = MapTests.Child(a1, "Leaf");
            a11.ConnectionGraphic.Style = ConnectionStyle.Elbow;

            // XmlCopy writes the branch and its subtree as text, FromXmlCopy builds a detached
            // branch from it, and GraftBranches hangs that copy under the root.
            NMMapBranch copy = NMMapBranch.FromXmlCopy(a.XmlCopy());
            root.GraftBranches(copy);
            Assert.Equal("Bold text", copy.EnclosedTextArea.Text.String);
            Assert.True(IsBold(copy.EnclosedTextArea.Text.Text, 6));
            Assert.False(IsBold(copy.EnclosedTextArea.Text.Text, 1));
            Assert.Equal("http://example.com/", copy.Hyperlinks.Single().LinkUrl);
            Assert.Equal("Note", copy.BranchNotes.Single().Text.String);
            Assert.Equal(new Size(8, 6), copy.EnclosedImage.Image.Size);
            Assert.Equal(ConnectionStyle.Arc, copy.ConnectionGraphic.Style);
            // Side and style are checked one and two levels down, so they must survive for
            // descendants as well as for the copied branch.
            NMMapBranch sub = copy.Children.Single();
            Assert.Equal(ConnectionSide.Top, sub.ConnectionGraphic.SideToParent);
            Assert.Equal(ConnectionStyle.Elbow, sub.Children.Single().ConnectionGraphic.Style);

            // The new map's root is built from branch a and keeps its image, and a's child Sub
            // becomes the root's only child.
            NMMap fromBranch = a.MapFromBranch();
            doc.Maps.Add(fromBranch);
            Assert.Equal("Sub", fromBranch.Root.Children.Single().EnclosedTextArea.Text.String);
            Assert.NotNull(fromBranch.Root.EnclosedImage.Image);
            // the new map's root stands where a new map's root stands, on a canvas that holds it all
            PointF middle = Geometry.Middle(fromBranch.Root.BranchBounds);
            // Precision 0 compares after rounding to whole units, allowing sub-unit drift in the
            // layout.
            Assert.Equal(fromBranch.CanvasSize.Width / 2, middle.X, 0);
            Assert.Equal(fromBranch.CanvasSize.Height / 2, middle.Y, 0);
            Assert.True(new RectangleF(PointF.Empty, fromBranch.CanvasSize).Contains(fromBranch.GetDrawingBoundsForAllGraphics()));
        }

        [Fact]
        public void MapCopyRenumbersOutlineAndReadsLowerCaseYes()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            NMMap map = doc.Maps[0];
            map.DisplayingOutlineNumbers = true;
            MapTests.Child(MapTests.Child(map.Root, "A"), "B");
            // The link line runs from the root to its grandchild B.
            map.CreateLinkLine(map.Root.MainGraphic, map.Root.Children[0].Children[0].MainGraphic);
            string xml = map.XmlCopy();
            // The copy's XML holds showingLinks as 2; swapping in lower-case yes checks that the
            // reader takes the word as an explicit true rather than an inherited value.
            Assert.Contains("<showingLinks>2</showingLinks>", xml);
            NMMap copy = NMMap.FromXmlCopy(xml.Replace("<showingLinks>2</showingLinks>", "<showingLinks>yes</showingLinks>"));
            // The copy recomputes outline numbers: the first child of the first child reads "1.1".
            Assert.Equal("1.1", copy.Root.Children[0].Children[0].OutlineNumber);
            Assert.False(copy.ShowingLinks.Inherits);
            Assert.True(copy.ShowingLinks.Value);
            NMLinkLine line = copy.LinkLines.Single();
            // Same, not Equal: the line's ends must point at the copy's own graphics.
            Assert.Same(copy.Root.MainGraphic, line.StartGraphic);
            Assert.Same(copy.Root.Children[0].Children[0].MainGraphic, line.EndGraphic);
        }

        [Fact]
        public void SavedDocumentOpensWithItsOwnOutlineFormats()
        {
            string file = Path.Combine(Path.GetTempPath(), "DataTests_" + Path.GetRandomFileName() + ".nmind");
            OutlineFormat[] saved = NMPreferences.Instance.OutlineFormat;
            // The preference is set to a format the document does not use, so reading the
            // document's two formats back proves they come from the file and not from preferences.
            NMPreferences.Instance.OutlineFormat = new[] { OutlineFormat.LowerCaseRoman };
            try
            {
                NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
                // Cleared first so the list holds exactly the two formats added.
                doc.OutlineFormatSettings.Clear();
                doc.OutlineFormatSettings.AddRange(OutlineFormat.UpperCaseAlpha, OutlineFormat.Numeric);
                MapTests.Child(doc.Maps[0].Root, "A");
                // an export-style save leaves the document changed, a save under its own name clean
                doc.Save(file, false);
                Assert.True(doc.IsDirty);
                doc.Save(file, true);
                Assert.False(doc.IsDirty);
                // The package written by a normal save reports version 4.
                Assert.Equal(4f, NMDocumentPackageHelper.GetVersion(file));

                NMMapsDoc opened = NMMapsDoc.Open(file, null);
                Assert.Equal(new[] { OutlineFormat.UpperCaseAlpha, OutlineFormat.Numeric }, opened.OutlineFormatSettings.ToArray());
                NMMapBranch a2 = opened.Maps[0].Root.Children.Single();
                Assert.Equal("A", a2.EnclosedTextArea.Text.String);
                // Opening leaves the document clean even though the file holds changes made after
                // creation.
                Assert.False(opened.IsDirty);
            }
            finally
            {
                NMPreferences.Instance.OutlineFormat = saved;
                File.Delete(file);
            }
        }
    }
}
