/*
 * Data shapes for the autocomplete script's settings: label and value pairs, plus a full-width
 * flag.
 */
namespace QuasaRia.WebReader.Components.Reports.ReportSearchBox
{
    internal class AutocompleteConfig
    {
        public List<AutocompleteSourceItem> Items { get; set; }

        public bool FullWidth { get; set; }
    }

    internal class AutocompleteSourceItem
    {
        public string Label { get; set; }

        /// <summary>
        /// Holds a report Id as text, which SearchBox later parses back into a Guid.
        /// </summary>
        public string Value { get; set; }
    }
}
