using System;

namespace PowerGui.Controls
{
	/// <summary>
	/// The edges of a master form a slave form is snapped on. At most one horizontal and one
	/// vertical flag are set at once.
	/// </summary>
	[Flags]
	public enum SnapEdge
	{
		None = 0,
		LeftInside = 0x01,
		LeftOutside = 0x02,
		RightInside = 0x04,
		RightOutside = 0x08,
		TopInside = 0x10,
		TopOutside = 0x20,
		BottomInside = 0x40,
		BottomOutside = 0x80,
		AllMask = 0xff
	}
}
