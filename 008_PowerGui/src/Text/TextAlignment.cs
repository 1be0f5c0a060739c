using System;

namespace PowerGui.Text
{
    /// <summary>
	/// Specifies the alignment of a text block relative to its layout rectangle.
	/// </summary>
	[Serializable]
	public enum TextAlignment : byte
	{
		/// <summary>
		/// Natural is 0, so it is the default for an unset TextAlignment field or a zeroed byte.
		/// </summary>
		Natural,
		/// <summary>
		/// The text is aligned to the left.
		/// </summary>
		Left,
		/// <summary>
		/// The text is aligned to the right.
		/// </summary>
		Right,
		/// <summary>
		/// The text is aligned in the center.
		/// </summary>
		Center,
		/// <summary>
		/// The text is justified.
		/// </summary>
		Justified
	}
}
