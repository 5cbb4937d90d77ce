/*
 * Hosts the page's notification list. It subscribes to the shared service's change event on
 * initialization, re-renders whenever the list changes and unsubscribes on disposal.
 */
using Microsoft.AspNetCore.Components;
using QuasaRia.WebReader.Components.DependencyInjection;

namespace QuasaRia.WebReader.Components.Notifications;

public partial class PageNotifications : QuasaRiaServicesComponentBase, IDisposable
{
    [Inject] private PageNotificationsService PageNotificationsService { get; set; } = null!;

    protected override void OnInitialized()
    {
        PageNotificationsService.OnNotificationsChanged += OnNotificationsChanged;
    }

    private async void OnNotificationsChanged()
    {
        // The event can be raised from outside the renderer's context, so InvokeAsync moves
        // StateHasChanged onto the component's dispatcher.
        await InvokeAsync(() => 
        {
            StateHasChanged();
        });
    }

    /// <summary>
    /// The "ViewModel" key must match the parameter name the notification components declare;
    /// renaming either side breaks the binding.
    /// </summary>
    private IDictionary<string, object> GenerateParameterDictionary(NotificationViewModelBase viewModel)
    {
        return new Dictionary<string, object>
        {
            { "ViewModel", viewModel }
        };
    }

    void IDisposable.Dispose()
    {
        PageNotificationsService.OnNotificationsChanged -= OnNotificationsChanged;
    }
}
