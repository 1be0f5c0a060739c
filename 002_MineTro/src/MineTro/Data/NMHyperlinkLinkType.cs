namespace MineTro.Data
{
    /// <summary>
    /// Describes an enummeration listing the various possible types of Hyperlink objects
    /// should the hyperlink in a node connect to internal or external objects
    /// </summary>
    public enum NMHyperlinkLinkType
    {
        /// <summary>
        /// Numbering starts at 1, so zero names no link type.
        /// </summary>
        File = 1,
        Url = 2,
        MineTroDocumentUrl = 3,
        MineTroDocumentFile = 4,
        EMail = 5
    }

}
