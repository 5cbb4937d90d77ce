using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Routing;

namespace QuasaRia.Web.Core.ApplicationInsights;

/// <summary> A component that tracks page views once the authentication state is known. </summary>
/// <seealso cref="ComponentBase" />
/// <seealso cref="IDisposable" />
public class ApplicationInsightsTrackPageViewsComponent : ComponentBase, IDisposable
{
    /// <summary>
    /// Cascaded from the authorization state provider; awaiting it keeps page views unrecorded
    /// until the state is known.
    /// </summary>
    [CascadingParameter]
    private Task<AuthenticationState> authStateProvider { get; set; }

    [Inject]
    private IEnrichedTelemetryClient telemetryClient { get; set; }
    [Inject]
    private NavigationManager navigationManager { get; set; }

    private AuthenticationState authState;

    /// <summary>
    /// Method invoked when the component is ready to start, having received its
    /// initial parameters from its parent in the render tree.
    /// </summary>
    protected override void OnInitialized()
    {
        // Only navigations after initialization are recorded; the first page load does not raise
        // LocationChanged here.
        navigationManager.LocationChanged += NavigationManager_OnLocationChanged;
    }

    protected override async Task OnParametersSetAsync()
    {
        // Awaited on every parameter set, so authState stays null until the first authentication
        // result arrives.
        authState = await authStateProvider;
    }

    /// <summary>
    /// Event handler for the LocationChanged event of the navigation manager.
    /// </summary>
    /// <param name="sender">The sender object.</param>
    /// <param name="e">The LocationChangedEventArgs object.</param>
    private void NavigationManager_OnLocationChanged(object sender, LocationChangedEventArgs e)
    {
        // Navigation events before authentication resolves are dropped and not recorded later.
        if (authState != null)
        {
            var pageViewTelemetry = new PageViewTelemetry(e.Location);

            telemetryClient.TrackPageView(pageViewTelemetry);
        }
    }

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
        // Unsubscribes so the scoped NavigationManager does not keep this disposed component alive
        // or call it.
        navigationManager.LocationChanged -= NavigationManager_OnLocationChanged;
    }
}
