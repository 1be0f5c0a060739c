namespace PowerGui.Tree
{
	/// <summary>
	/// Specifies the type of event raised from a <see cref="MutableTreeModel"/>.
	/// </summary>
	public enum TreeEventType
	{
		/// <summary>
		/// Values run 0 to 5 and are not flags, so each event reports exactly one kind of change.
		/// </summary>
		NodeChanged = 0x0,
		SizeChanged = 0x0 + 1,
		ExpandedChanged = 0x0 + 2,
		HierarchyChanged = 0x0 + 3,
		NodeAdded = 0x0 + 4,
		NodeRemoved = 0x0 + 5
	}
}
