namespace PowerGui.Text
{
	/// <summary>
	/// Specifies the type of change for a document.
	/// </summary>
	public enum DocumentChangeType
	{
		/// <summary>
		/// Indicates that the updated text content only has changed.
		/// </summary>
		TextChange = 0x0,
		/// <summary>
		/// Indicates that the updated style has changed.
		/// </summary>
		StyleChange = 0x0 + 1,
		/// <summary>
		/// Indicates that the updated paragraph format has changed.
		/// </summary>
		LineStyleChange = 0x0 + 2,
		/// <summary>
		/// Indicates that an embedded graphic element has been attached to the document.
		/// </summary>
		DocumentGraphicAttached = 0x0 + 3
	}
}
