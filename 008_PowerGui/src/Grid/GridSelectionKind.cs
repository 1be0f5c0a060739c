namespace PowerGui.Grid
{
	/// <summary>
	/// Specifies the behavior of a grid selection.
	/// </summary>
	/// <remarks>
	/// <para>Affects the way a rectangular selection is reported to the <see cref="TextGrid.GridSelectionChanged"/> event.</para>
    /// </remarks>
	public enum GridSelectionKind
	{
		/// <summary>
		/// Selection will report entire rows.
		/// </summary>
		/// <remarks><para>The <see cref="TextGrid.GridSelectionChanged"/> event will always report all columns, regardless of the columns selected in the region.</para></remarks>
		Row = 0,
		/// <summary>
		/// Selection will report entire columns.
		/// </summary>
		/// <remarks><para>The <see cref="TextGrid.GridSelectionChanged"/> event will always report all rows, regardless of the rows selected in the region.</para></remarks>
		Column = 1,
		/// <summary>
		/// Selection will report individual cells.
		/// </summary>
		Cell = 2
	}
}
