using System;

namespace PowerGui.Tree
{
	/// <summary>
	/// A node that joined or left a <see cref="TreeSelectionModel"/>.
	/// </summary>
	public class TreeSelectionChangedEventArgs : EventArgs
	{
		TreeNode node;
		bool selected;

		public TreeSelectionChangedEventArgs(TreeNode node, bool selected)
		{
			this.node = node;
			this.selected = selected;
		}

		public TreeNode Node { get { return node; } }

		/// <summary>
		/// True when the node was selected, false when it was deselected.
		/// </summary>
		public bool Selected { get { return selected; } }
	}
}
