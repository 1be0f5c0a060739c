namespace PowerGui.Text.RtfRead
{
	/// <summary>
	/// The type of data stored in <see cref="RtfParseNode"/>
	/// </summary>
	public enum RtfNodeType
	{
        /// <summary>
		/// Root node of the RTF Stream
		/// </summary>
        Root = 0x0,
		/// <summary>
		/// Word data
		/// </summary>
        Keyword = 0x0 + 1,
		/// <summary>
		/// Identifier or other data
		/// </summary>
        Control = 0x0 + 2,
		/// <summary>
		/// Text stream
		/// </summary>
        Text = 0x0 + 3,
		/// <summary>
		/// Nested string of data
		/// </summary>
        Group = 0x0 + 4,
		/// <summary>
		/// Indicates no type
		/// </summary>
        None = 0x0 + 5
	}
}
