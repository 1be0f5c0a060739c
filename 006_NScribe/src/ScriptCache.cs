using Usp10;

namespace NScribe
{
	/// <summary>
	/// The native cache of one font's measured glyphs; it fills on first use.
	/// </summary>
	public class ScriptCache
	{
		internal SCRIPT_CACHE Handle;

		internal ScriptCache() {}

		internal void Free()
		{
			Uniscribe.ScriptFreeCache(ref Handle);
		}
	}
}
