namespace MineTro.Data.Utils
{
    /// <summary>
    /// Names of the attributes of an attributed string's runs, as rich text is stored.
    /// </summary>
    public static class NSStringDocument
    {
        public const string NSFontAttributeName = "NSFont";
        public const string NMWinFontAttributeName = "NMWinFont";
        public const string NSUnderlineStyleAttributeName = "NSUnderline";
        public const string NSStrikethroughStyleAttributeName = "NSStrikethrough";
        public const string NSForegroundColorAttributeName = "NSColor";
    }
}
