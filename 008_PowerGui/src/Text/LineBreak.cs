using System;

namespace PowerGui.Text
{
	/// <summary>
	/// Specifies the way a text is wrapped.
	/// </summary>
	[Flags]
	public enum LineBreak
	{
		/// <summary>
		/// Wrap text on word boundaries.
		/// </summary>
		Word = 1,

		/// <summary>
		/// Wrap text on character boundaries.
		/// </summary>
		Char = 2,

		/// <summary>
		/// Indicates that lines must contain at least one measurement unit.
		/// </summary>
		AtLeastOneCharFlag = 0x100,

		/// <summary>
		/// Indicates that lines must contain at least one measurement unit.
		/// </summary>
		AtLeastOneWordFlag = 0x200,

		/// <summary>
		/// Mask to extract only the row-break logic.
		/// </summary>
		MaskValue = 0xff,

		/// <summary>
		/// Mask to extract all flags.
		/// </summary>
		MaskFlag = 0xff00

	}
}
