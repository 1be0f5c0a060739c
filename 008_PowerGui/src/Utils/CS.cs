using System;

namespace PowerGui.Utils
{
	/// <summary>
	/// Window class styles (CS_*) of user32.
	/// </summary>
	[Flags]
	public enum CS : uint
	{
		CS_DROPSHADOW = 0x00020000
	}
}
