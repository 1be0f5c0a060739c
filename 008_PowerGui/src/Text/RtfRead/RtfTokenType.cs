namespace PowerGui.Text.RtfRead
{
    /// <summary>
    /// Identifies what type parse token was read from the scanner.
    /// </summary>
    public enum RtfTokenType
    {
        /// <summary>
        /// No token
        /// </summary>
        None = 0x0,
        /// <summary>
        /// A keyword
        /// </summary>
        Keyword = 0x0 + 1,
        /// <summary>
        /// A control identifier
        /// </summary>
        Control = 0x0 + 2,
        /// <summary>
        /// Body text
        /// </summary>
        Text = 0x0 + 3,
        /// <summary>
        /// End of stream reached.
        /// </summary>
        Eof = 0x0 + 4,
        /// <summary>
        /// Start of a group.
        /// </summary>
        GroupStart = 0x0 + 5,
        /// <summary>
        /// End of a group.
        /// </summary>
        GroupEnd = 0x0 + 6
    }
}
