namespace PowerGui.Tree
{
    /// <summary>
    /// Defines the method that will handle changed events from the tree model.
    /// </summary>
    public delegate void TreeEventHandler(object sender, TreeEventArgs e);
}
