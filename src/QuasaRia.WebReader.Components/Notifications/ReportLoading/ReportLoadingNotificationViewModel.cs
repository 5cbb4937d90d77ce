/*
 * Marks a report-loading notification and names the component that renders it.
 */
namespace QuasaRia.WebReader.Components.Notifications.ReportLoading;

public class ReportLoadingNotificationViewModel : NotificationViewModelBase
{
    public override Type ComponentType => typeof(ReportLoadingNotification);
}
