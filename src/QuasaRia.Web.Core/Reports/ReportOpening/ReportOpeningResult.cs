/*
 * Carries the outcome of opening a report: the Result base holds success or the error message, and
 * the nullable report, folder path and validation messages carry the details.
 */
using QuasaRia.Core.GenericClasses;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Validation;

namespace QuasaRia.Web.Core.Reports.ReportOpening;

/// <summary>
///     The result of opening a report.
/// </summary>
public class ReportOpeningResult : Result
{
    public OlapReport? OlapReport { get; set; }

    public IEnumerable<string>? ReportFolderPath { get; set; }

    public IEnumerable<ValidationMessage>? ValidationMessages { get; set; }

    public ReportOpeningResult(string errorMessage) : base(errorMessage)
    {
    }

    public ReportOpeningResult()
    {
    }
}
