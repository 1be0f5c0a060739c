namespace PowerGui.Controls
{
	/// <summary>
	/// When a <see cref="ScrollView"/> shows a scroll bar.
	/// </summary>
	public enum ScrollBarPolicy
	{
		/// <summary>
		/// Shown only when the content does not fit.
		/// </summary>
		WhenRequired,
		AlwaysVisible,
		AlwaysHidden
	}
}
