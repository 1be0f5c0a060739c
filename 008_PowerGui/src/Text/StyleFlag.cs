using System;

namespace PowerGui.Text
{
    /// <summary>
	/// Specifies what properties of a <see cref="StyleInfo"/> are assigned a value.
	/// </summary>
	[Serializable]
	[Flags]
	public enum StyleFlag
	{
		/// <summary>
		/// Distinct bits mark which StyleInfo properties carry a value, for example Bold |
		/// ForeColor = 0x81.
		/// </summary>
		None = 0x00000000,
		Bold = 0x00000001,
		Italic = 0x00000002,
		Strikeout = 0x00000004,
		Underline = 0x00000008,
		Kerning = 0x00000010,
		EmSize = 0x00000020,
		BaseLineOffset = 0x00000040,
		ForeColor = 0x00000080,
		UnderlineColor = 0x00000100,
		StrikeoutColor = 0x00000200,
		FontFamily = 0x00000400,
		Link = 0x00000800
	}
}
