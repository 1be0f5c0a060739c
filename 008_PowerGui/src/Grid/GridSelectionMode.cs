using System;

namespace PowerGui.Grid
{
	/// <summary>
	/// Specifies the selection Mode allowed in a grid.
	/// </summary>
	public enum GridSelectionMode
	{
		/// <summary>
		/// User may only select a single grid region.
		/// </summary>
		Single = 0x0,
		/// <summary>
		/// User may select multiple grid regions.
		/// </summary>
		Multiple = 0x0 + 1,
		/// <summary>
		/// User may select a grid by dragging with the mouse through grid cells.
		/// </summary>
		Continuous = 0x0 + 2
	}
}
