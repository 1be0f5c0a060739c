using Usp10;

namespace NScribe
{
	/// <summary>
	/// The glyphs a font uses for blanks, missing characters and kashida.
	/// </summary>
	public class ScriptFontProperties
	{
		internal SCRIPT_FONTPROPERTIES Value;

		public ScriptFontProperties(GdiGraphics g, ScriptCache cache)
		{
			int hr = Uniscribe.ScriptGetFontProperties(g.Hdc, ref cache.Handle, out Value);
			if(hr < 0)
				throw Script.ErrorResult(hr);
		}
	}
}
