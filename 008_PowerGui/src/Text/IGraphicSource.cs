using System;
using System.Drawing;
using NScribe;

namespace PowerGui.Text
{
	/// <summary>
	/// Represents an object which can return a graphics object for measuring text.
	/// </summary>
	public interface IGraphicSource : IDisposable
	{
		/// <summary>
		/// Each GetGraphics call should be matched by ReleaseGraphics once measuring is done.
		/// </summary>
		Graphics GetGraphics();
		void ReleaseGraphics();
		/// <summary>
		/// The FontQuality comes from NScribe and sets how glyphs are rendered when measuring.
		/// </summary>
		NScribe.FontQuality FontQuality { get; }
		System.Drawing.GraphicsUnit PageUnit { get; set; }
	}

}
