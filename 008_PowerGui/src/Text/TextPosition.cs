namespace PowerGui.Text
{
	/// <summary>
	/// Specifies whether the text is aligned to the Above or Below of a line.
	/// </summary>
	public enum TextPosition
	{
		/// <summary>
		/// Text is aligned above
		/// </summary>
		Above,
		/// <summary>
		/// Text is aligned below
		/// </summary>
		Below,
        /// <summary>
        /// Text is aligned in the middle
        /// </summary>
		Middle
	}
}
