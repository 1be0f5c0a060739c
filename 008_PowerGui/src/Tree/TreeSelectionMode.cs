using System;

namespace PowerGui.Tree
{
	/// <summary>
	/// Controls the behavior of a <see cref="TreeUI"/> when attached to a <see cref="TextTree"/> when selection is allowed.
	/// </summary>
	public enum TreeSelectionMode
	{
		/// <summary>
		/// Allows selecting individual nodes in the tree.
		/// </summary>
		Single = 0x0,
		/// <summary>
		/// Allows selecting multiple nodes in the tree.
		/// </summary>
		Multiple = 0x0 + 1
	}
}
