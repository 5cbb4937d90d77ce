using System.Text.RegularExpressions;

namespace QuasaRia.Core.Helpers
{
    /// <summary>
    /// Matches text against user wildcards: "*" stands for any run of characters, "?" for one character.
    /// </summary>
    public static class WildCardHelper
    {
        /// <summary>
        /// True when the text holds a "*" or "?" wildcard.
        /// </summary>
        public static bool HasWildcards(string text)
        {
            return text != null && text.IndexOfAny(new[] { '*', '?' }) >= 0;
        }

        /// <summary>
        /// True when the whole value matches the wildcard expression; case is ignored, as in the data sources' LIKE.
        /// </summary>
        public static bool IsMatch(string value, string expression)
        {
            if (value == null || expression == null)
            {
                return false;
            }

            string pattern = "^" + Regex.Escape(expression).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            return Regex.IsMatch(value, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }
}
