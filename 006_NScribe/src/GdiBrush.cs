using System;
using System.Drawing;
using Usp10;

namespace NScribe
{
	public class GdiBrush : IDisposable
	{
		internal HBRUSH Handle;

		public GdiBrush(Color color)
		{
			Handle = Gdi.CreateSolidBrush(ColorTranslator.ToWin32(color));
		}

		public bool Disposed {get {return Handle == null;}}

		public void Dispose()
		{
			Handle = null;
		}
	}
}
