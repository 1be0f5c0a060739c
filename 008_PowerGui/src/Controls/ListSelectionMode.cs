namespace PowerGui.Controls
{
	/// <summary>
	/// How many items a <see cref="ListSelectionModel"/> may hold selected.
	/// </summary>
	public enum ListSelectionMode
	{
		/// <summary>
		/// One item at most.
		/// </summary>
		Single,
		/// <summary>
		/// One contiguous range.
		/// </summary>
		Range,
		/// <summary>
		/// Any number of ranges.
		/// </summary>
		Multiple
	}
}
