namespace NScribe
{
	/// <summary>
	/// Width of a run: the space before the glyphs (A), the glyphs (B) and after them (C).
	/// </summary>
	public struct ABC
	{
		public float A;
		public float B;
		public float C;
	}
}
