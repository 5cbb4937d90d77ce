/*
 * Extension that formats a boolean as "Yes" or "No" for display.
 */
namespace QuasaRia.UI.WPF.Helpers
{
    public static class DisplayStrings
    {
        public static string ToDisplayString(this bool b)
        {
            return b ? "Yes" : "No";
        }
    }
}
