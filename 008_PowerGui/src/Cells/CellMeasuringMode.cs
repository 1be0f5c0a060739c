namespace PowerGui.Cells
{
	/// <summary>
	/// Which dimension of a cell is asked for when it is measured.
	/// </summary>
	public enum CellMeasuringMode
	{
		/// <summary>
		/// Both width and height, unwrapped.
		/// </summary>
		Preferred,
		/// <summary>
		/// The width; the height stays as it is.
		/// </summary>
		FixedHeight,
		/// <summary>
		/// The height for the current cell width.
		/// </summary>
		FixedWith
	}
}
