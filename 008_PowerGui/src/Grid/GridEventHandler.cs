namespace PowerGui.Grid
{
	/// <summary>
	/// Defines a method that will handle grid model change events.
	/// </summary>
	public delegate void GridEventHandler(object sender, GridEventArgs e);
}
