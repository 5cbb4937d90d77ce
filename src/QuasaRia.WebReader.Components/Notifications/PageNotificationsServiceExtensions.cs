/*
 * Shorthand helpers that build a NotificationViewModel with a title, message and fixed level and
 * pass it to AddNotification, so the cap, the report-run replacement and the change event of the
 * service apply unchanged. The second error overload also attaches the exception to the view
 * model.
 */
namespace QuasaRia.WebReader.Components.Notifications;

public static class PageNotificationsServiceExtensions
{
    public static void AddErrorNotification(this PageNotificationsService pageNotificationsService, string title, string message)
    {
        pageNotificationsService.AddNotification(new NotificationViewModel
        {
            Title = title,
            Message = message,
            NotificationLevel = NotificationLevel.Error,
        });
    }

    public static void AddErrorNotification(this PageNotificationsService pageNotificationsService, string title, string message, Exception exception)
    {
        pageNotificationsService.AddNotification(new NotificationViewModel
        {
            Title = title,
            Message = message,
            Exception = exception,
            NotificationLevel = NotificationLevel.Error,
        });
    }

    public static void AddInfoNotification(this PageNotificationsService pageNotificationsService, string title, string message)
    {
        pageNotificationsService.AddNotification(new NotificationViewModel
        {
            Title = title,
            Message = message,
            NotificationLevel = NotificationLevel.Info,
        });
    }
}
