/*
 * Shows and dismisses the "Loading Report ..." notification through the shared page list, with
 * both calls serialized on one lock.
 */
namespace QuasaRia.WebReader.Components.Notifications.ReportLoading;

public class ReportLoadingNotifierService
{
    private readonly PageNotificationsService pageNotificationsService;

    private readonly object locker = new();

    public ReportLoadingNotifierService(PageNotificationsService pageNotificationsService)
    {
        this.pageNotificationsService = pageNotificationsService;
    }

    public void ShowLoadingReportNotification()
    {
        lock (locker)
        {
            var reportRunNotificationViewModel = new ReportLoadingNotificationViewModel
            {
                Message = "Loading Report ..."
            };

            pageNotificationsService.AddNotification(reportRunNotificationViewModel);
        }
    }

    public void DismissLoadingReportNotification()
    {
        lock (locker)
        {
            // Removes every report-loading view model, because adding one does not replace earlier
            // ones; one dismiss clears all repeated shows.
            pageNotificationsService.RemoveNotificationsOfType<ReportLoadingNotificationViewModel>();
        }
    }
}
