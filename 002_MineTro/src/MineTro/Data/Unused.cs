namespace MineTro.Data
{
    /// <summary>
    /// Describes an enumeration listing the POSSIBLE position of text in a branch (possibly part
    /// of a NodeBlock, a node or a link line, among others)
    /// </summary>
    public enum TEXT_POSITION
    {
        ON_TOP = 0,
        /// <summary>
        /// INSIDE takes the implicit value 1.
        /// </summary>
        INSIDE
    }

    /// <summary>
    /// describes an enumeration listing the various suffix image types possible in a node
    /// </summary>
    public enum SuffixImageType
    {
        Hyperlink = 0,
        AttachedText,
        ScreenWriter,
        Checkbox,
        PercentComplete,
        Priority,
        /// <summary>
        /// Last sits after every real type, so it equals the count of real types, which is 6.
        /// </summary>
        Last
    }
}
