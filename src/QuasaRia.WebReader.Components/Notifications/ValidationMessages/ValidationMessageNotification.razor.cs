/*
 * Renders a validation-message notification card with the same level-based title and CSS mapping
 * as the general notification card. Dismissing removes its view model from the shared page list.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using QuasaRia.WebReader.Components.DependencyInjection;

namespace QuasaRia.WebReader.Components.Notifications.ValidationMessages;

public partial class ValidationMessageNotification : QuasaRiaServicesComponentBase
{
    [Parameter, EditorRequired] public ValidationMessageNotificationViewModel ViewModel { get; set; } = null!;
    [Inject] private PageNotificationsService PageNotificationService { get; set; } = null!;

    /// <summary>
    /// The service raises the change event, so the list host re-renders without this card.
    /// </summary>
    private void Dismiss()
    {
        PageNotificationService.RemoveNotification(ViewModel);
    }

    private MarkupString CardTitle()
    {
        // Levels outside Error, Warning and Info throw, so a new level needs a case here and in
        // CardClasses.
        return ViewModel.NotificationLevel switch
        {
            NotificationLevel.Error =>
                new("<i class=\"fa-solid fa-circle-exclamation\"></i>&nbsp; Error Notification"),
            NotificationLevel.Warning =>
                new("<i class=\"fa-solid fa-triangle-exclamation\"></i>&nbsp; Warning Notification"),
            NotificationLevel.Info =>
                new("<i class=\"fa-solid fa-circle-info\"></i>&nbsp; Info Notification"),
            _ => throw new NotImplementedException(),
        };
    }

    private string CardClasses()
    {
        // Warning and Info share the same classes; only Error gets the danger background.
        return ViewModel.NotificationLevel switch
        {
            NotificationLevel.Error => "text-bg-danger",
            NotificationLevel.Warning => "text-fc-primary",
            NotificationLevel.Info => "text-fc-primary",
            _ => throw new NotImplementedException(),
        };
    }
}
