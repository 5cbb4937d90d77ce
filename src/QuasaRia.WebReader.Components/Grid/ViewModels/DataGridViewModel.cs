/*
 * Holds everything the grid renders: the title, columns, all rows, the currently visible subset,
 * hierarchy settings, validation messages and generated CSS.
 */
using QuasaRia.Core.Validation;
using QuasaRia.WebReader.Components.Reports.ReportTitle;
using System.Collections.Generic;

namespace QuasaRia.WebReader.Components.Grid.ViewModels
{
    public class DataGridViewModel
    {
        public ReportTitleViewModel ReportTitleViewModel { get; set; } = new ReportTitleViewModel();

        public ICollection<TableColumnViewModel>? Columns { get; set; }

        public ICollection<TableRowViewModel> Rows { get; set; } = new List<TableRowViewModel>();

        /// <summary>
        /// Kept separate from Rows. DataGrid refills it through DataGridViewModelFactory when a
        /// hierarchy node is expanded or collapsed.
        /// </summary>
        public ICollection<TableRowViewModel> VisibleRows { get; set; } = new List<TableRowViewModel>();

        public ReportHierarchyViewModel? ReportHierarchyViewModel { get; set; }

        public ICollection<ValidationMessage> ValidationMessages { get; set; } = new List<ValidationMessage>();

        public bool UseVirtualization { get; set; } = false;

        // Dynamically generated CSS for Custom Formats (From DataSpace)
        public string? ReportFormatStylesCSS { get; set; }
        /// <summary>
        /// Handed to DataGridStylingService on the grid's first render only.
        /// </summary>
        public List<KeyValuePair<string, string>>? CSSCustomProperties { get; set; }

        /// <summary>
        /// Resets row data and styling but keeps the title, columns, hierarchy settings and
        /// validation messages. CSSCustomProperties becomes an empty list, not null.
        /// </summary>
        public void ClearRowData()
        {
            this.Rows.Clear();
            this.VisibleRows.Clear();
            UseVirtualization = false;
            ReportFormatStylesCSS = string.Empty;
            CSSCustomProperties = new List<KeyValuePair<string, string>>();
        }
    }
}
