namespace PowerGui.Controls
{
	/// <summary>
	/// Handles the cancel request of a popup; set Cancel to keep it open.
	/// </summary>
	public delegate void PopupCancelEventHandler(object sender, PopupCancelEventArgs e);
}
