namespace PowerGui.Controls
{
	/// <summary>
	/// What asked for a context menu.
	/// </summary>
	public enum ContextMenuReason
	{
		RightClick,
		MenuKeyPressed
	}
}
