namespace MineTro.Data.Utils
{
    /// <summary>
    /// A font as Windows names it: family name, size in points, bold and italic.
    /// </summary>
    public class NMWinFont
    {
        public string Name { get; set; }
        public float Size { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
    }
}
