/*
 * Notification severities, from informational through warning to error.
 */
namespace QuasaRia.WebReader.Components.Notifications;

public enum NotificationLevel
{
    Info, Warning, Error
}
