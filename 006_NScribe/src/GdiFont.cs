using System;
using System.Drawing;
using Usp10;

namespace NScribe
{
	/// <summary>
	/// A GDI font made from a System.Drawing.Font (which the caller may dispose), with the
	/// script cache that goes with it.
	/// </summary>
	public class GdiFont : IDisposable
	{
		internal HFONT Handle;
		private ScriptCache scriptCache = new ScriptCache();

		public GdiFont(GdiGraphics g, Font font)
		{
			Handle = Gdi.CreateFont(font);
		}

		public ScriptCache ScriptCache {get {return scriptCache;}}
		public bool Disposed {get {return Handle == null;}}

		/// <summary>
		/// The font is selected into g only while its metrics are read.
		/// </summary>
		public TextMetric GetMetric(GdiGraphics g)
		{
			HFONT old = Gdi.SelectObject(g.Hdc, Handle);
			TEXTMETRIC tm;
			Gdi.GetTextMetrics(g.Hdc, out tm);
			Gdi.SelectObject(g.Hdc, old);
			return new TextMetric(tm);
		}

		public OutlineTextMetric GetOutlineMetric(GdiGraphics g)
		{
			HFONT old = Gdi.SelectObject(g.Hdc, Handle);
			OUTLINETEXTMETRIC otm;
			Gdi.GetOutlineTextMetrics(g.Hdc, out otm);
			Gdi.SelectObject(g.Hdc, old);
			return new OutlineTextMetric(otm);
		}

		public void Dispose()
		{
			if(Handle != null)
			{
				scriptCache.Free();
				Gdi.DeleteObject(Handle);
				Handle = null;
			}
		}
	}
}
