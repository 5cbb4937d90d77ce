/*
 * Code-behind for the report-loading notification card. It only declares the view model parameter
 * and injects the active report and page notification services for its markup.
 */
using Microsoft.AspNetCore.Components;
using QuasaRia.Web.Core.Reports.ReportRunning;
using QuasaRia.WebReader.Components.DependencyInjection;

namespace QuasaRia.WebReader.Components.Notifications.ReportLoading;

public partial class ReportLoadingNotification : QuasaRiaServicesComponentBase
{
    [Parameter, EditorRequired] public ReportLoadingNotificationViewModel ViewModel { get; set; } = null!;
    [Inject] private IActiveReportService activeReportService { get; set; } = null!;
    [Inject] private PageNotificationsService PageNotificationService { get; set; } = null!;
}
