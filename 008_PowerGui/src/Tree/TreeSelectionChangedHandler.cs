namespace PowerGui.Tree
{
	/// <summary>
	/// Applies to internal TreeSelection event.
	/// </summary>
	public delegate void TreeSelectionChangedHandler(object sender, TreeSelectionChangedEventArgs e);
}
