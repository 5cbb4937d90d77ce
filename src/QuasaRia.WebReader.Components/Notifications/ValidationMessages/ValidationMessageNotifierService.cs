/*
 * Turns validation messages into one page notification. The level comes from the most severe
 * message unless the caller supplies one, and an empty sequence adds nothing.
 */
using QuasaRia.Core.Validation;

namespace QuasaRia.WebReader.Components.Notifications.ValidationMessages;

public class ValidationMessageNotifierService
{
    private readonly PageNotificationsService pageNotificationsService;

    public ValidationMessageNotifierService(PageNotificationsService pageNotificationsService)
    {
        this.pageNotificationsService = pageNotificationsService;
    }

    public void ShowMessagesAsNotification(IEnumerable<ValidationMessage> messages)
    {
        if (!messages.Any())
            return;

        // Levels are compared as integers; for messages at levels 0 and 1 the maximum is 1, which
        // maps to Warning.
        var maxLevel = messages.Max(x => (int)x.Level);
        var notificationLevel = MapNotificationLevel(maxLevel);

        ShowMessagesAsNotification(messages, notificationLevel);
    }

    /// <summary>
    /// Also returns early on an empty sequence, since this overload can be called directly.
    /// </summary>
    public void ShowMessagesAsNotification(IEnumerable<ValidationMessage> messages, NotificationLevel notificationLevel)
    {
        if (!messages.Any())
            return;

        var notification = new ValidationMessageNotificationViewModel
        {
            Title = "Validation Information",
            Messages = messages,
            NotificationLevel = notificationLevel,
        };

        pageNotificationsService.AddNotification(notification);
    }

    private NotificationLevel MapNotificationLevel(int maxLevelForValidationMessage)
    {
        // Only 0 maps to Info and 1 to Warning; every other value, including negatives, becomes
        // Error.
        if (maxLevelForValidationMessage == 0)
            return NotificationLevel.Info;
        if (maxLevelForValidationMessage == 1)
            return NotificationLevel.Warning;
        return NotificationLevel.Error;
    }
}
