/*
 * Declares the holder of the currently open report and its opening result, with events raised when
 * a report opens, closes, starts and finishes. The start and finish events are raised through its
 * Invoke methods, and the last finish arguments stay readable afterwards.
 */
using System;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Web.Core.Reports.ReportOpening;

namespace QuasaRia.Web.Core.Reports.ReportRunning;

public interface IActiveReportService
{
    ReportOpeningResult ReportOpeningResult { get; }
    OlapReport Report { get; }
    bool ReportIsOpen { get; }

    event Action OnReportOpened;
    event Action OnReportClosed;
    event Action<ReportStartedEventArgs> OnReportStarted;
    event Action<ReportFinishedEventArgs> OnReportFinished;
    ReportFinishedEventArgs LastReportFinishedEventArgs { get; }
    
    void OpenNewReport(ReportOpeningResult reportOpeningResult);
    void CloseReport();
    void InvokeBlankReportRun();
    void InvokeOnReportStarted(ReportStartedEventArgs reportStartedEventArgs);
    void InvokeOnReportFinished(ReportFinishedEventArgs reportFinishedEventArgs);
}
