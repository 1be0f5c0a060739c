namespace PowerGui.Controls
{
	/// <summary>
	/// Where a popup is placed against its owner rectangle; see PopupControl.GetPopupLocation.
	/// </summary>
	public enum PopupSide
	{
		BottomLeft,
		BottomRight,
		TopLeft,
		TopRight,
		LeftUp,
		LeftDown,
		RightUp,
		RightDown
	}
}
