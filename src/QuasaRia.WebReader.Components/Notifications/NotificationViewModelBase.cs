using System;

namespace QuasaRia.WebReader.Components.Notifications;

public abstract class NotificationViewModelBase
{
    public NotificationLevel NotificationLevel { get; set; }
    public string Title { get; set; }
    public string Message { get; set; }

    // This type is used by the DynamicComponent to decide which component to render
    public abstract Type ComponentType { get; }
}
