namespace PowerGui.Grid
{
	/// <summary>
	/// Specifies the styles of grid lines.
	/// </summary>
	public enum GridLineStyle
	{
		/// <summary>
		/// A solid single line.
		/// </summary>
		Solid = 0x0,
		/// <summary>
		/// A dashed line.
		/// </summary>
		Dash = 0x0 + 1,
		/// <summary>
		/// A dotted line.
		/// </summary>
		Dot = 0x0 + 2,
		/// <summary>
		/// An alternating dash-dot line.
		/// </summary>
		DashDot = 0x0 + 3,
		/// <summary>
		/// An alternating dash-dot-dot line.
		/// </summary>
		DashDotDot = 0x0 + 4
	}
}
