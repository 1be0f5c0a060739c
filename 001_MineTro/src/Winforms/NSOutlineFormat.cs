namespace MineTro.Winforms
{
    /// <summary>
    /// The outline format names as documents store them (MineTro.Data's OutlineFormatEnumHelper
    /// writes the OutlineFormat member names).
    /// </summary>
    internal static class NSOutlineFormat
    {
        public const string NS_FormatNumeric = "Numeric";
        public const string NS_FormatUpperCaseAlpha = "UpperCaseAlpha";
        public const string NS_FormatLowerCaseAlpha = "LowerCaseAlpha";
        public const string NS_FormatUpperCaseRoman = "UpperCaseRoman";
        public const string NS_FormatLowerCaseRoman = "LowerCaseRoman";
    }
}
