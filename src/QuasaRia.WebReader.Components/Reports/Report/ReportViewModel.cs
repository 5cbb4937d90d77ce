/*
 * Holds the report page's display state, which Report sets: the name for the page title, plus
 * loaded and running flags.
 */
namespace QuasaRia.WebReader.Components.Reports.Report;

#pragma warning disable BL0007 // Component parameters should be auto properties
public class ReportViewModel
{
    public string? ReportName { get; set; }

    public bool ReportLoaded { get; set; }

    public bool ReportRunInProgress { get; set; }
}
#pragma warning restore BL0007 // Component parameters should be auto properties
