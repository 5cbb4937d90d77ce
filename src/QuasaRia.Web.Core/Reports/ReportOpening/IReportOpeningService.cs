/*
 * Declares opening a report by its Guid, returning a ReportOpeningResult.
 */
using System;

namespace QuasaRia.Web.Core.Reports.ReportOpening;

public interface IReportOpeningService
{
    ReportOpeningResult Open(Guid reportId);
}
