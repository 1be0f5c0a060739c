using System.Drawing;
using Usp10;

namespace NScribe
{
	/// <summary>
	/// Outline font metrics in the unit of the GdiGraphics they were read on. Positions and
	/// offsets are measured upward from the baseline; ItalicAngle is in tenths of a degree.
	/// </summary>
	public struct OutlineTextMetric
	{
		public TextMetric TextMetrics;
		public float UnderscoreSize;
		public float UnderscorePosition;
		public float StrikeoutPosition;
		public int ItalicAngle;
		public SizeF SubscriptSize;
		public PointF SubscriptOffset;
		public SizeF SuperscriptSize;
		public PointF SuperscriptOffset;

		internal OutlineTextMetric(OUTLINETEXTMETRIC otm)
		{
			TextMetrics = new TextMetric(otm.TextMetrics);
			UnderscoreSize = otm.UnderscoreSize;
			UnderscorePosition = otm.UnderscorePosition;
			StrikeoutPosition = otm.StrikeoutPosition;
			ItalicAngle = otm.ItalicAngle;
			SubscriptSize = otm.SubscriptSize;
			SubscriptOffset = otm.SubscriptOffset;
			SuperscriptSize = otm.SuperscriptSize;
			SuperscriptOffset = otm.SuperscriptOffset;
		}
	}
}
