/*
 * Drives the export routes end to end: RTF through its options dialog, PNG and JPEG images with
 * the JPEG quality taken from its dialog, PDF with document metadata, and screenplay output as RTF
 * and as a binary .fcf file. TwoMaps builds a shared two-map document with a note on one branch,
 * and InOrder checks that pieces of text appear in a given order. The WinForms collection keeps
 * these form-creating tests from running alongside other classes in that collection, and each
 * instance writes into its own temp folder that Dispose deletes.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MineTro.Data;
using MineTro.GUI;
using MineTro.GUI.ImportExports;
using MineTro.Tests.Data;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PowerGui.Text;
using PowerGui.Utils;
using Xunit;

namespace MineTro.Tests.ImportExports
{
    [Collection("WinForms")]
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, making the folder name unique.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "MineTroExport" + Guid.NewGuid().ToString("N"));

        public ExportTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        static NMMapsDoc TwoMaps()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            doc.Maps[0].Root.EnclosedTextArea.Text.String = "First";
            NMMapBranch alpha = MapTests.Child(doc.Maps[0].Root, "Alpha");
            NMAttachedText note = new NMAttachedText();
            note.Text.String = "Remember";
            alpha.BranchNotes.Add(note);
            NMMap second = doc.AddDefaultMap();
            second.Root.EnclosedTextArea.Text.String = "Second";
            MapTests.Child(second.Root, "Beta");
            return doc;
        }

        /// <summary>
        /// Each search resumes at the start of the previous match, not after it, so the parts must
        /// occur in the given order; for "abc" with "a" then "c", "a" is found at 0 and "c" at 2.
        /// Ordinal matching compares exact characters.
        /// </summary>
        static void InOrder(string text, params string[] parts)
        {
            int at = 0;
            foreach (string part in parts)
            {
                at = text.IndexOf(part, at, StringComparison.Ordinal);
                Assert.True(at >= 0, part + " missing or out of order in: " + text);
            }
        }

        [Fact]
        public void RtfHoldsTheBranchTextsAndTheNoteOnlyWhenAsked()
        {
            NMMapsDoc doc = TwoMaps();
            using (RtfExportDialog dialog = new RtfExportDialog())
            {
                // FromRtf turns the RTF back into a text document so its plain text can be
                // searched; with the dialog's initial settings the note text is included.
                string withNotes = DocExchange.FromRtf(null, null, RtfExports.ToRtf(doc, dialog.TX_INCL)).ToString();
                InOrder(withNotes, "First", "Alpha", "Remember", "Second", "Beta");

                ((CheckBox)dialog.Controls.Find("LONG_TEXT", false)[0]).Checked = false;
                ((CheckBox)dialog.Controls.Find("ATTACHED_GR_TEXT", false)[0]).Checked = false;
                // With both boxes unchecked, the branch texts stay in order and the note text is
                // gone.
                string withoutNotes = DocExchange.FromRtf(null, null, RtfExports.ToRtf(doc, dialog.TX_INCL)).ToString();
                InOrder(withoutNotes, "First", "Alpha", "Second", "Beta");
                Assert.DoesNotContain("Remember", withoutNotes);
            }
        }

        [Fact]
        public void PngAndJpegHoldTheMapImageAndALowerQualityIsSmaller()
        {
            NMMap map = TwoMaps().Maps[1];
            // The drawing bounds are measured up front to check the image size against them.
            RectangleF bounds = MapDrawing.DrawingBounds(map);
            string png = Path.Combine(dir, "map.png"), low = Path.Combine(dir, "low.jpeg"), high = Path.Combine(dir, "high.jpeg");
            // The shared quality setting is saved so finally can restore it.
            int quality = ImportExportSettings.Shared.JpgExportQuality;
            try
            {
                // Starting from 80 makes the dialog's change to 10 visible in the shared setting.
                ImportExportSettings.Shared.JpgExportQuality = 80;
                using (Bitmap image = Map2Image.ToBitmap(map))
                {
                    image.Save(png, ImageFormat.Png);
                    using (JpgExportDialog dialog = new JpgExportDialog())
                    {
                        // The dialog is shown before its value is set and its accept button
                        // clicked, which writes the new quality into the shared settings.
                        dialog.Show();
                        ((NumericUpDown)dialog.Controls.Find("quality", false)[0]).Value = 10;
                        ((Button)dialog.AcceptButton).PerformClick();
                    }
                    // The low file uses the quality from the settings, now 10, and the high file
                    // uses 95, so the size comparison below has a known order.
                    ImageUtil.SaveJpeg(low, image, ImportExportSettings.Shared.JpgExportQuality);
                    ImageUtil.SaveJpeg(high, image, 95);
                }
                Assert.Equal(10, ImportExportSettings.Shared.JpgExportQuality);
                using (Image back = Image.FromFile(png))
                {
                    // The image may exceed the drawing bounds by up to 40 pixels in each
                    // direction.
                    Assert.InRange(back.Width, bounds.Width, bounds.Width + 40);
                    Assert.InRange(back.Height, bounds.Height, bounds.Height + 40);
                    using (Image jpeg = Image.FromFile(low))
                        Assert.Equal(back.Size, jpeg.Size);
                }
                Assert.True(new FileInfo(low).Length < new FileInfo(high).Length);
            }
            finally
            {
                ImportExportSettings.Shared.JpgExportQuality = quality;
            }
        }

        [Fact]
        public void PdfHasAPageAMapAndTheDocumentTitle()
        {
            NMMapsDoc doc = TwoMaps();
            // The PDF title comes from the file name without its folder or extension, as the title
            // check below shows.
            doc.Filename = Path.Combine(dir, "Plans.nmind");
            doc.Creator = "Ann";
            string file = Path.Combine(dir, "Plans.pdf");
            using (PdfExportDialog dialog = new PdfExportDialog(doc))
                PdfExport.ExportToFile(dialog.MapsToExport, file, dialog.ExportMapBackground, PdfExport.PdfDocumentMetadata.FromMineTroDocumentMetadata(doc));

            // Import mode is enough for reading the pages and the document info.
            using (PdfDocument pdf = PdfReader.Open(file, PdfDocumentOpenMode.Import))
            {
                // One page for each map of the two-map document.
                Assert.Equal(2, pdf.PageCount);
                foreach (PdfPage page in pdf.Pages)
                    Assert.NotNull(page.Resources.Elements.GetDictionary("/XObject")); // the map's image
                Assert.Equal("Plans", pdf.Info.Title);
                // The author comes from the document's Creator.
                Assert.Equal("Ann", pdf.Info.Author);
            }
        }

        [Fact]
        public void ScreenplayHoldsTheScriptsInMapOrder()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            NMMap map = doc.Maps[0];
            NMMapBranch one = MapTests.Child(map.Root, "One");
            NMMapBranch two = MapTests.Child(map.Root, "Two");
            one.ScreenwriterText.Text.Append("INT. HOUSE\nJOHN\nHello");
            // Marks the first paragraph, starting at offset 0, with the Scene style; the other
            // paragraphs keep their own.
            ScreenWriterXml.SetStyle(one.ScreenwriterText.Text, 0, 1, ScreenWriterXml.SWStyle.Scene);
            two.ScreenwriterText.Text.Append("EXT. GARDEN");
            ScreenScriptExports exports = new ScreenScriptExports();

            string rtf = Path.Combine(dir, "script.rtf");
            // The extension picks the output form: .rtf here, .fcf below.
            exports.Save(map, rtf);
            InOrder(DocExchange.FromRtf(null, null, File.ReadAllText(rtf)).ToString(), "INT. HOUSE", "JOHN", "Hello", "EXT. GARDEN");

            string fcf = Path.Combine(dir, "script.fcf");
            exports.Save(map, fcf);
            byte[] data = File.ReadAllBytes(fcf);
            // The .fcf file starts with the four ASCII bytes FTXT.
            Assert.Equal("FTXT", Encoding.ASCII.GetString(data, 0, 4));
            // Paragraphs in the .fcf file end with a carriage return.
            InOrder(Encoding.ASCII.GetString(data), "INT. HOUSE\r", "EXT. GARDEN\r");
            // each paragraph's element code stands before its text: 1 for a scene, 7 for general
            int scene = Encoding.ASCII.GetString(data).IndexOf("INT. HOUSE");
            // The four bytes just before the scene text are read as an Int32 in the machine's byte
            // order.
            Assert.Equal(1, BitConverter.ToInt32(data, scene - 4));
        }
    }
}
