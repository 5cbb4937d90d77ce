/*
 * Holds the separator shown between folder names, both as plain text and as an HTML entity in
 * markup form.
 */
using Microsoft.AspNetCore.Components;


namespace QuasaRia.WebReader.Components.Helpers
{
    public static class UIHelpers
    {
        public static string FileFolderSeparator = " » ";
        public static MarkupString FileFolderSeparatorMarkup = new MarkupString("&#187;");
    }
}
