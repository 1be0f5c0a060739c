using System;

namespace PowerGui.Tree
{
	/// <summary>
	/// A node of a <see cref="TreeView"/> handed to its <see cref="TreeCell"/>.
	/// </summary>
	public class TreeCellEventArgs : EventArgs
	{
		TreeView view;
		TreeNode node;

		public TreeCellEventArgs(TreeView view, TreeNode node)
		{
			if (view == null)
				throw new ArgumentNullException("view");
			this.view = view;
			this.node = node;
		}

		public TreeView TreeView { get { return view; } }

		public TreeNode Node { get { return node; } }
	}
}
