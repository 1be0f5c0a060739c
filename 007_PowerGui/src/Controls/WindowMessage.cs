namespace PowerGui.Controls
{
	/// <summary>
	/// Window message numbers (WM_*) the popup hooks look for.
	/// </summary>
	public enum WindowMessage
	{
		WM_ACTIVATEAPP = 0x001C,
		WM_WINDOWPOSCHANGED = 0x0047
	}
}
