/*
 * Holds the ordered list of notifications shown on the current page and raises
 * OnNotificationsChanged after each add, remove or clear so that hosting components re-render.
 * Adding first drops any existing report-run notification, then appends, then trims the oldest
 * entry past the cap. Navigating to a new location empties the list. The list has no locking of
 * its own.
 */
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components;

namespace QuasaRia.WebReader.Components.Notifications;

public class PageNotificationsService : IDisposable
{
    /// <summary>
    /// With four shown, adding a fifth removes index 0, the oldest.
    /// </summary>
    private const int MaxNotifications = 4;

    private readonly NavigationManager navigationManager;

    public event Action? OnNotificationsChanged;

    public IEnumerable<NotificationViewModelBase> Notifications => notifications;
    private List<NotificationViewModelBase> notifications = new();

    public PageNotificationsService(NavigationManager navigationManager)
    {
        this.navigationManager = navigationManager;
        navigationManager.LocationChanged += NavigationManager_LocationChanged;
    }

    private void NavigationManager_LocationChanged(object? sender, LocationChangedEventArgs e)
    {
        ClearNotifications();
    }

    public void AddNotification(NotificationViewModelBase notificationViewModel)
    {
        // This runs before Add, so a new report-run notification replaces the previous one and
        // does not count toward the cap.
        EnsureNoReportProgressNotificationsAreOnDisplay(notificationViewModel);

        notifications.Add(notificationViewModel);

        EnsureMaxNotificationsShown();

        OnNotificationsChanged?.Invoke();
    }

    public void RemoveNotification(NotificationViewModelBase notificationViewModel)
    {
        // Raises the change event even when the view model was not in the list.
        notifications.Remove(notificationViewModel);

        OnNotificationsChanged?.Invoke();
    }

    public void RemoveNotificationsOfType<T>() where T : NotificationViewModelBase
    {
        // ToList snapshots the matches, because removing from the list while enumerating it would
        // throw.
        foreach (var notification in notifications.OfType<T>().ToList())
        {
            notifications.Remove(notification);
        }

        OnNotificationsChanged?.Invoke();
    }

    public void NotifyNotificationsUpdated(NotificationViewModelBase notificationViewModel)
    {
        // Only raises the event for view models still on display, so updates to a dismissed
        // notification cause no re-render.
        if (notifications.Contains(notificationViewModel))
        {
            OnNotificationsChanged?.Invoke();
        }
    }

    public void ClearNotifications()
    {
        notifications.Clear();

        OnNotificationsChanged?.Invoke();
    }

    public void Dispose()
    {
        navigationManager.LocationChanged -= NavigationManager_LocationChanged;
    }

    private void EnsureNoReportProgressNotificationsAreOnDisplay(NotificationViewModelBase notificationViewModel)
    {
        if (notificationViewModel is Notifications.ReportRun.ReportRunNotificationViewModel)
        {
            notifications.RemoveAll(x => x is Notifications.ReportRun.ReportRunNotificationViewModel);
        }
    }

    private void EnsureMaxNotificationsShown()
    {
        if (notifications.Count > MaxNotifications)
        {
            notifications.RemoveAt(0);
        }
    }
}
