/*
 * Carries a report title's text, tooltip caption and format style for the ReportTitle component.
 */
using QuasaRia.WebReader.Components.CSS;

namespace QuasaRia.WebReader.Components.Reports.ReportTitle;

public class ReportTitleViewModel
{
    public string Title { get; set; } = null!;

    public WebFormatStyle WebFormatStyle { get; set; } = null!;

    public string Caption { get; set; } = null!;

    /// <summary>
    /// False for a null or empty title.
    /// </summary>
    public bool HasTitle => !string.IsNullOrEmpty(Title);
}
