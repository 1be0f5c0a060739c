using System.Text;

namespace MineTro.Utils
{
    /// <summary>
    /// String helpers of the data model.
    /// </summary>
    public static class StringManipulator
    {
        /// <summary>
        /// Puts the text on one line: line breaks and tabs become spaces; with collapseSpaces set,
        /// each run of white space becomes a single space.
        /// </summary>
        public static string FlattenString(string text, bool collapseSpaces)
        {
            if (text == null) return null;
            StringBuilder sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                bool space = char.IsWhiteSpace(c);
                if (space && collapseSpaces && sb.Length > 0 && sb[sb.Length - 1] == ' ') continue;
                sb.Append(space ? ' ' : c);
            }
            return sb.ToString();
        }

        /// <summary>string.Format with the string as the format.</summary>
        public static string ToFormat(this string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}
