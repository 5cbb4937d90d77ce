/*
 * Marks a report-run progress notification; the page service keeps at most one.
 */
namespace QuasaRia.WebReader.Components.Notifications.ReportRun;

public class ReportRunNotificationViewModel : NotificationViewModelBase
{
    public override Type ComponentType => typeof(ReportRunNotification);
}
