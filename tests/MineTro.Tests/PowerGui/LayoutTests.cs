/*
 * Tests DocumentUI laid out on a bitmap's Graphics. It covers word wrap against line width, hit
 * testing, painting, right-to-left order, export to an image and the page unit used for measuring.
 * Painted output is judged only by counting pixels darker than half brightness.
 */
using System;
using System.Drawing;
using PowerGui.Text;
using Xunit;

namespace MineTro.Tests.PowerGui
{
	public class LayoutTests
	{
		/// <summary>
		/// The first line is long enough to wrap at both widths used below.
		/// </summary>
		const string Text = "The quick brown fox jumps over the lazy dog, again and again.\nSecond line.";

		static int VisualLineCount(DocumentUI ui)
		{
			int count = 0;
			foreach (LineRun line in ui.VisualLines)
				count++;
			return count;
		}

		static int DarkPixels(Bitmap bitmap)
		{
			int dark = 0;
			for (int x = 0; x < bitmap.Width; x++)
				for (int y = 0; y < bitmap.Height; y++)
					if (bitmap.GetPixel(x, y).GetBrightness() < 0.5f)
						dark++;
			return dark;
		}

		[Fact]
		public void WrapsHitTestsAndPaints()
		{
			Document doc = new Document(Text);
			using (Bitmap bitmap = new Bitmap(300, 200))
			{
				using (Graphics g = Graphics.FromImage(bitmap))
				using (DocumentUI ui = new DocumentUI(DocumentUI.GetSource(g)))
				{
					ui.Document = doc;
					ui.LineWidth = 280;
					ui.WordWrap = true;
					// At width 280 the long line still wraps, giving at least three visual lines
					// once the second logical line is counted. At width 90 there must be more.
					int wide = VisualLineCount(ui);
					ui.LineWidth = 90;
					int narrow = VisualLineCount(ui);
					Assert.True(wide >= 3, "wide " + wide);
					Assert.True(narrow > wide, narrow + " <= " + wide);

					LineRun second = ui.LogicalLines[1];
					// A point just inside the top of the second logical line hits that line's
					// first offset, and the far right of the last row hits the document end.
					Assert.Equal(doc.Text.GetLineOffset(1), ui.HitTest(new PointF(0, second.YOffset + 1)));
					Assert.Equal(doc.Length, ui.HitTest(new PointF(1000, ui.DocumentSize.Height - 1)));
					Assert.Equal(0, ui.HitTest(new PointF(0, 1)));

					g.Clear(Color.White);
					ui.Paint(new PaintUIEventArg(g, new RectangleF(0, 0, 300, 200)));
				}
				Assert.True(DarkPixels(bitmap) > 100);
			}
		}

		[Fact]
		public void RightToLeftRunsAreShownInVisualOrder()
		{
			// Two right-to-left runs: the first logical one is shown rightmost.
			Document doc = new Document("\u05d0\u05d1\u05d2\u05d3\u05d4\u05d5");
			// Bolding the first three letters splits the text into two runs.
			doc.SetTextStyle(0, 3, StyleFlag.Bold, true);
			using (Bitmap bitmap = new Bitmap(10, 10))
			using (Graphics g = Graphics.FromImage(bitmap))
			using (DocumentUI ui = new DocumentUI(DocumentUI.GetSource(g)))
			{
				ui.Document = doc;
				// x = 1 is the visual left, which holds the logical end of the text, so the hit
				// offset is 5 or 6.
				Assert.True(ui.HitTest(new PointF(1, 1)) >= 5);
			}
		}

		[Fact]
		public void DocumentBecomesAnImage()
		{
			Document doc = new Document("Picture this");
			using (Bitmap image = DocExchange.ToImage(doc, 0, doc.Length))
			{
				Assert.True(image.Width > 40 && image.Height > 8, image.Size.ToString());
				Assert.True(DarkPixels(image) > 20);
			}
		}

		static float Width(GraphicsUnit unit)
		{
			using (Bitmap bitmap = new Bitmap(10, 10))
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.PageUnit = unit;
				using (DocumentUI ui = new DocumentUI(DocumentUI.GetSource(g)))
				{
					ui.Document = new Document("Hello world");
					// With inch units the preferred width comes back in inches, and multiplying by
					// DpiX turns it into pixels for comparison.
					return ui.DocumentPreferredSize.Width * (unit == GraphicsUnit.Inch ? g.DpiX : 1);
				}
			}
		}

		[Fact]
		public void DisplayUnitsArePixelsAndInchesAreInches()
		{
			float pixels = Width(GraphicsUnit.Pixel);
			Assert.True(pixels > 50);
			// Display units must match pixels to one decimal place, and inches must match them to
			// the nearest whole pixel.
			Assert.Equal(pixels, Width(GraphicsUnit.Display), 1);
			Assert.Equal(pixels, Width(GraphicsUnit.Inch), 0);
		}
	}
}
