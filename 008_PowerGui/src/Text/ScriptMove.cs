using System;

namespace PowerGui.Text
{
	/// <summary>
	/// Specifies the unit of movement that is used when navigating through a string of text.
	/// </summary>
	public enum ScriptMove
	{
		/// <summary>
		/// Move the character.
		/// </summary>
		Char = 0x0,
		/// <summary>
		/// Move the glyph cluster.
		/// </summary>
		Cluster = 0x0 + 1,
		/// <summary>
		/// Move the next word.
		/// </summary>
		Word = 0x0 + 2
	}
}
