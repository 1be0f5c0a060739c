/*
 * Prints a Document page by page through the PrintDocument events, painting a fresh DocumentUI
 * into each page's margin area. currentH carries the vertical offset already printed from one page
 * to the next, and OnBeginPrint resets it so every print job starts at the top of the document.
 */
namespace PowerGui.Text
{
	using System;
	using System.Drawing;
	using System.Drawing.Printing;


	public class PrinterUI : PrintDocument
	{
		private Document document;
		float currentH;

		public PrinterUI( Document doc)
		{
			if (doc == null)
				throw new ArgumentNullException();
			document = doc;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		public Document Document
		{
			get { return document; }
		}

		protected override void OnBeginPrint(PrintEventArgs e)
		{
			base.OnBeginPrint(e);
			currentH = 0;
		}

		protected override void OnPrintPage(PrintPageEventArgs e)
		{
			base.OnPrintPage(e);
			e.Graphics.IntersectClip(e.MarginBounds);
			e.Graphics.TranslateTransform(e.MarginBounds.X, e.MarginBounds.Y);
			// Shifting up by currentH makes the document part starting at currentH appear at the
			// top margin, while the clip keeps other parts off the page.
			e.Graphics.TranslateTransform(0, -currentH);

			using (DocumentUI ui = this.CreateUI(e))
			{
				ui.Document = this.Document;
				ui.LineWidth = e.MarginBounds.Width;
				RectangleF area = new RectangleF(new PointF(), e.MarginBounds.Size);
				area.Y = currentH;
				PaintUIEventArg ea = new PaintUIEventArg(e.Graphics, area);
				ea.Printing = true;
				ea.WholeLine = true;
				ea.SelectionBack = Color.Empty;
				// Paint returns the height reached on this page; pages continue while it stays
				// below DocumentHeight.
				currentH = ui.Paint(ea);
				e.HasMorePages = currentH < ui.DocumentHeight;
			}
		}

		/// <summary>
		/// Override to supply a different DocumentUI; one is created and disposed for each page.
		/// </summary>
		protected virtual DocumentUI CreateUI(PrintPageEventArgs e)
		{
			return new DocumentUI(DocumentUI.GetSource(e.Graphics));
		}

		private bool DrawTestMixed(PrintPageEventArgs e)
		{
			e.Graphics.DrawLine(Pens.Red, e.MarginBounds.X - 10, e.MarginBounds.Y, e.MarginBounds.X + 30, e.MarginBounds.Y);
			e.Graphics.DrawLine(Pens.Red, e.MarginBounds.X, e.MarginBounds.Y - 10, e.MarginBounds.X, e.MarginBounds.Y + 10);

			System.Windows.Forms.TextRenderer.DrawText(e.Graphics, "QWERTY", new Font(FontFamily.GenericSerif, 12.0f, FontStyle.Bold), e.MarginBounds.Location, Color.DarkRed);
			e.HasMorePages = false; // one pass
			return true;
		}

		protected override void OnQueryPageSettings(QueryPageSettingsEventArgs e)
		{
			base.OnQueryPageSettings(e);
		}
	}
}
