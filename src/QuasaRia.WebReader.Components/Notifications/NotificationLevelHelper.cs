/*
 * Maps a logging level onto a notification level, so a message logged at a given severity can be
 * shown with matching notification styling.
 */
using Microsoft.Extensions.Logging;
using System;

namespace QuasaRia.WebReader.Components.Notifications;

public static class NotificationLevelHelper
{
    public static NotificationLevel CalculateNotificationLevel(LogLevel loggingLevel)
    {
        switch (loggingLevel)
        {
            case LogLevel.Error:
            case LogLevel.Critical:
                return NotificationLevel.Error;
            case LogLevel.Warning:
                return NotificationLevel.Warning;
            case LogLevel.Information:
            case LogLevel.Debug:
                return NotificationLevel.Info;
            default:
                // Trace, None and any other value not listed above land here and throw, with the
                // level's name as the message.
                throw new NotImplementedException(loggingLevel.ToString());
        }
    }
}
