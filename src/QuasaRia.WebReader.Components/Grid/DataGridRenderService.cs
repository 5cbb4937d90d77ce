/*
 * Lets any component ask subscribed grids to re-render, with a flag saying whether their visible
 * rows must be recalculated first.
 */
using System;

namespace QuasaRia.WebReader.Components.Grid
{
    public class DataGridRenderService
    {
        public event Action<StateHasChangedRequestEventArgs>? StateHasChangedRequest;

        public void RequestStateChanged(bool shouldRecalculateVisibleRows = false)
        {
            var eventArgs = new StateHasChangedRequestEventArgs { ShouldRecalculateVisibleRows = shouldRecalculateVisibleRows };
            // When nothing is subscribed, the null-conditional invoke does nothing.
            StateHasChangedRequest?.Invoke(eventArgs);
        }
    }

    public class StateHasChangedRequestEventArgs
    {
        public bool ShouldRecalculateVisibleRows { get; set; }
    }
}
