namespace PowerGui.Controls
{
	/// <summary>
	/// When a press and move of the left mouse button starts a drag in a view.
	/// </summary>
	public enum DragBehavior
	{
		/// <summary>
		/// The move extends the selection; nothing is dragged.
		/// </summary>
		DoNotDrag,
		/// <summary>
		/// The move drags the selection wherever the press was.
		/// </summary>
		ClickAndDrag,
		/// <summary>
		/// The move drags only when the press was on a selected item.
		/// </summary>
		SelectAndDrag,
		/// <summary>
		/// The move drags the item under the press, which the press selects.
		/// </summary>
		Drag
	}
}
