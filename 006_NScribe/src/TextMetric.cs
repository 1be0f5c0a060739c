using Usp10;

namespace NScribe
{
	/// <summary>
	/// Font metrics in the unit of the GdiGraphics they were read on.
	/// </summary>
	public struct TextMetric
	{
		public float Ascent;
		public float Descent;
		public float AveCharWidth;

		internal TextMetric(TEXTMETRIC tm)
		{
			Ascent = tm.Ascent;
			Descent = tm.Descent;
			AveCharWidth = tm.AveCharWidth;
		}
	}
}
