using System;
using System.Drawing;
using System.Drawing.Text;
using Usp10;

namespace NScribe
{
	/// <summary>
	/// A GDI device context on a System.Drawing.Graphics, in the given unit. The Graphics stays
	/// the caller's.
	/// </summary>
	public class GdiGraphics : IDisposable
	{
		internal HDC Hdc;

		public GdiGraphics(GdiUnit unit, FontQuality quality, Graphics g)
		{
			Hdc = Gdi.CreateDC(g, (GraphicsUnit)unit, (TextRenderingHint)quality);
		}

		public void Select(GdiFont font)
		{
			Gdi.SelectObject(Hdc, font.Handle);
		}

		public void Select(GdiBrush brush)
		{
			Gdi.SelectObject(Hdc, brush.Handle);
		}

		/// <summary>The text colour; GDI ignores its alpha.</summary>
		public void Select(Color textColor)
		{
			Gdi.SetTextColor(Hdc, ColorTranslator.ToWin32(textColor));
		}

		public void Dispose()
		{
			Hdc = null;
		}
	}
}
