namespace PowerGui.Grid
{
	/// <summary>
	/// Specifies the resize mode of the <see cref="TextGrid"/>.
	/// </summary>
	/// <remarks>
	/// A given resize mode can be addative.  For example, <see cref="ResizeWithHeader"/> addes resize bars to
	/// allow sizing the Row and Column headers - if they are visible.  This resize mode can be combined with
	/// <see cref="ResizeWithGrid"/> to allow sizing both header and grid positions.  However, you cannot combine
	/// <see cref="NoResize"/> or <see cref="AutoResize"/> with any other resize mode.
	/// </remarks>
	public enum ResizeMode
	{
		/// <summary>
		/// ResizeWithHeader | ResizeWithGrid gives 0x1 | 0x2 = 3, the same value as AutoResize, and
		/// the enum has no Flags attribute.
		/// </summary>
		NoResize = 0,
		ResizeWithHeader = 0x1,
		ResizeWithGrid = 0x2,
		AutoResize = 0x3
	}
}
