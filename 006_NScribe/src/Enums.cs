using System.Drawing;
using System.Drawing.Text;

namespace NScribe
{
	/// <summary>
	/// An even level runs left to right, an odd one right to left. Each direction has one value
	/// under several names.
	/// </summary>
	public enum BidiLevel
	{
		LeftToRight = 0, Ltr = 0, Left2Right = 0, LTR = 0,
		RightToLeft = 1, Rtl = 1, Right2Left = 1, RTL = 1,
	}

	public enum SicFlag
	{
		Neutral = 1,
	}

	/// <summary>How glyphs are rendered.</summary>
	public enum FontQuality
	{
		GridFit = (int)TextRenderingHint.SingleBitPerPixelGridFit,
		HintedAntialias = (int)TextRenderingHint.AntiAliasGridFit,
		ClearTypeNaturalQuality = (int)TextRenderingHint.ClearTypeGridFit,
	}

	/// <summary>The unit a GdiGraphics takes and gives coordinates in.</summary>
	public enum GdiUnit
	{
		Pixel = (int)GraphicsUnit.Pixel,
		Point = (int)GraphicsUnit.Point,
		Inch = (int)GraphicsUnit.Inch,
		Document = (int)GraphicsUnit.Document,
	}

	/// <summary>Results of the native calls.</summary>
	public enum ErrorCode
	{
		InvalidArgument = unchecked((int)0x80070057),
		OutOfMemory = unchecked((int)0x8007000E),
		Pending = unchecked((int)0x8000000A),
	}
}
