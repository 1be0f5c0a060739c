namespace PowerGui.Text.RtfWrite
{
    /// <summary>
    /// Specifies the alignment of paragraphs in an Microsoft Word document. 
    /// </summary>
    public enum WordTextAlign
    {
        /// <summary>
        /// Left align paragraphs.
        /// </summary>
        Left = 0x0,
        /// <summary>
        /// Center paragraphs.
        /// </summary>
        Center = 0x0 + 1,
        /// <summary>
        /// Right align paragraphs.
        /// </summary>
        Right = 0x0 + 2,
        /// <summary>
        /// Justify paragraphs.
        /// </summary>
        Justified = 0x0 + 3
    }
}
