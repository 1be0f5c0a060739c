using System.Text.RegularExpressions;

namespace MineTro.Utils.Text.RegularExpressions
{
    /// <summary>
    /// Shared regular expressions for checking user input.
    /// </summary>
    public static class RegexLibrary
    {
        static readonly Regex Email = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s.]+$", RegexOptions.Compiled);

        /// <summary>
        /// True for one address of the form name@domain.tld; null or empty text is no address.
        /// </summary>
        public static bool IsEmail(string text)
        {
            return !string.IsNullOrEmpty(text) && Email.IsMatch(text.Trim());
        }
    }
}
