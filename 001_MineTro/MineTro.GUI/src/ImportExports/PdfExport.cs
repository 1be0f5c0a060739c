using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using MineTro.Data;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace MineTro.GUI.ImportExports
{
    /// <summary>
    /// Writes maps to a PDF file, one page a map, with the document's metadata in the file's info.
    /// </summary>
    public static class PdfExport
    {
        /// <summary>What the PDF's document info holds.</summary>
        public class PdfDocumentMetadata
        {
            public string Title { get; set; }
            public string Author { get; set; }
            public string Subject { get; set; }
            public string Keywords { get; set; }
            public string Company { get; set; }
            public DateTime CreationDate { get; set; }

            /// <summary>
            /// The document's metadata: the title is the document's name, else its file name, else
            /// the first map's name; the author is the creator and the subject the comments.
            /// </summary>
            public static PdfDocumentMetadata FromMineTroDocumentMetadata(NMMapsDoc doc)
            {
                PdfDocumentMetadata m = new PdfDocumentMetadata();
                m.Title = doc.Name;
                if (string.IsNullOrEmpty(m.Title) && !string.IsNullOrEmpty(doc.Filename))
                    m.Title = Path.GetFileNameWithoutExtension(doc.Filename);
                if (string.IsNullOrEmpty(m.Title) && doc.Maps.Count > 0)
                    m.Title = doc.Maps[0].UserName;
                m.Author = doc.Creator;
                m.Subject = doc.Comments;
                m.Keywords = string.Join(", ", doc.Keywords.ToArray());
                m.Company = doc.Organization;
                m.CreationDate = doc.CreationDate;
                return m;
            }
        }

        /// <summary>
        /// Writes each map on its own page, the page the size of the map's drawing, on the map's
        /// background or on white, and the metadata into the document info.
        /// </summary>
        public static void ExportToFile(IEnumerable<NMMap> maps, string file, bool exportBackground, PdfDocumentMetadata metadata)
        {
            using (PdfDocument pdf = new PdfDocument())
            {
                pdf.Info.Title = metadata.Title ?? "";
                pdf.Info.Author = metadata.Author ?? "";
                pdf.Info.Subject = metadata.Subject ?? "";
                pdf.Info.Keywords = metadata.Keywords ?? "";
                if (!string.IsNullOrEmpty(metadata.Company))
                    pdf.Info.Elements.SetString("/Company", metadata.Company);
                if (metadata.CreationDate != DateTime.MinValue)
                    pdf.Info.CreationDate = metadata.CreationDate;

                foreach (NMMap map in maps)
                    AddPage(pdf, map, exportBackground);
                pdf.Save(file);
            }
        }

        /// <summary>The map's image on its page, drawn at twice its size so text stays sharp.</summary>
        static void AddPage(PdfDocument pdf, NMMap map, bool exportBackground)
        {
            const float scale = 2f;
            using (Bitmap bitmap = Map2Image.ToBitmap(map, scale, exportBackground))
            using (MemoryStream png = new MemoryStream())
            {
                bitmap.Save(png, ImageFormat.Png);
                png.Position = 0;
                using (XImage image = XImage.FromStream(png))
                {
                    // Map units are points, so the page is the map's drawing size.
                    double width = bitmap.Width / scale, height = bitmap.Height / scale;
                    PdfPage page = pdf.AddPage();
                    page.Width = XUnit.FromPoint(width);
                    page.Height = XUnit.FromPoint(height);
                    using (XGraphics gfx = XGraphics.FromPdfPage(page))
                        gfx.DrawImage(image, 0, 0, width, height);
                }
            }
        }
    }
}
