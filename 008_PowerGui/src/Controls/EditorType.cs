namespace PowerGui.Controls
{
	/// <summary>
	/// How an editor control is put on its host by the <see cref="EditorManager"/>.
	/// </summary>
	public enum EditorType
	{
		/// <summary>
		/// Inside the host over the cell, ended when the control is validated.
		/// </summary>
		Bulk,
		/// <summary>
		/// Inside the host over the cell.
		/// </summary>
		Continuous,
		/// <summary>
		/// In a popup window below the cell.
		/// </summary>
		Floating,
		/// <summary>
		/// The editor that sits in a grid cell, which the cells open as <see cref="Bulk"/>.
		/// </summary>
		Cell = Bulk
	}
}
