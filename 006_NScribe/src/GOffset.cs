namespace NScribe
{
	/// <summary>
	/// Offset of a glyph from its place (native GOFFSET).
	/// </summary>
	public struct GOffset
	{
		private float du;
		private float dv;
	}
}
