/*
 * Caption-drawing options as single-bit flags, so any mix combines with bitwise OR.
 */
using System;

namespace PowerGui.Controls
{
	/// <summary>
	/// Draw Caption flags
	/// </summary>
	[Flags()]
	public enum eDrawCaption : uint
	{
		DC_ACTIVE = 0x0001,
		DC_SMALLCAP = 0x0002,
		DC_ICON = 0x0004,
		DC_TEXT = 0x0008,
		DC_INBUTTON = 0x0010,
		DC_GRADIENT = 0x0020
	}
}
