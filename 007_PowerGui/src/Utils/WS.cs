using System;

namespace PowerGui.Utils
{
	/// <summary>
	/// Window styles (WS_*) and extended window styles (WS_EX_*) of CreateParams.
	/// </summary>
	[Flags]
	public enum WS : uint
	{
		WS_POPUP = 0x80000000,
		WS_EX_LEFT = 0x00000000,
		WS_EX_TOPMOST = 0x00000008,
		WS_EX_TRANSPARENT = 0x00000020,
		WS_EX_TOOLWINDOW = 0x00000080,
		WS_EX_LAYERED = 0x00080000
	}
}
