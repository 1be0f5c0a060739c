using System;

namespace PowerGui.Tree
{
	/// <summary>
	/// A change in a tree model, raised by <see cref="TreeNodeCollection.TreeChanged"/>.
	/// </summary>
	public class TreeEventArgs : EventArgs
	{
		TreeNode node;
		TreeEventType eventType;
		bool visible = true;

		/// <summary>
		/// node may be null for a change of a top-level collection.
		/// </summary>
		public TreeEventArgs(TreeNode node, TreeEventType eventType)
		{
			this.node = node;
			this.eventType = eventType;
		}

		public TreeNode Node { get { return node; } }

		public TreeEventType EventType { get { return eventType; } }

		/// <summary>
		/// Cleared while the event climbs past a collapsed node, so listeners higher up know the
		/// change cannot be seen.
		/// </summary>
		public bool IsVisibleNode
		{
			get { return visible; }
			set { visible = value; }
		}
	}
}
