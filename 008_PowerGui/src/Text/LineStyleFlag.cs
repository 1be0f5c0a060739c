using System;

namespace PowerGui.Text
{
	/// <summary>
	/// Specifies what properties of a <see cref="StyleLineInfo"/> are assigned a value.
	/// </summary>
	[Serializable]
	[Flags]
	public enum LineStyleFlag
	{
		/// <summary>
		/// Each value is a distinct bit, so set properties combine with |; None means no property
		/// is assigned.
		/// </summary>
		None = 0x0,
		ParagraphStyle = 0x1,
		TabStops = 0x2,
		DefaultTabInterval = 0x4,
		FirstLineIndent = 0x8,
		LineIndent = 0x10,
		BidiLevel = 0x20
	}
}
