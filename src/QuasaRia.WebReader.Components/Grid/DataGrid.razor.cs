/*
 * Root grid component that re-renders whenever any component raises the shared
 * DataGridRenderService event. It subscribes on initialization and unsubscribes on dispose. When a
 * request carries the recalculation flag, it first recomputes the view model's visible rows
 * through DataGridViewModelFactory. On the first render only, it passes the view model's CSS
 * custom properties to DataGridStylingService.
 */
using QuasaRia.WebReader.Components.DependencyInjection;
using Microsoft.AspNetCore.Components;
using QuasaRia.WebReader.Components.Grid.CSS;
using QuasaRia.WebReader.Components.Grid.ViewModels;

namespace QuasaRia.WebReader.Components.Grid
{
    public partial class DataGrid : QuasaRiaServicesComponentBase, IDisposable
    {
        [Inject] private DataGridRenderService DataGridRenderService { get; set; } = default!;
        [Inject] private DataGridStylingService DataGridStylingService { get; set; } = default!;

        [Parameter, EditorRequired]
        public DataGridViewModel ViewModel { get; set; } = null!;

        [Parameter, EditorRequired]
        public bool ReportRunInProgress { get; set; }

        /// <summary>
        /// The service's event holds a reference to this component until Dispose removes the
        /// handler, so both steps must stay paired.
        /// </summary>
        protected override void OnInitialized()
            => DataGridRenderService.StateHasChangedRequest += DataGridRenderService_OnStateHasChangedRequest;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Custom properties are applied once, so later changes to
            // ViewModel.CSSCustomProperties are not pushed again from here.
            if (firstRender)
            {
                await DataGridStylingService.ConfigureCustomProperties(ViewModel.CSSCustomProperties);
            }
        }

        /// <summary>
        /// Rows stay hidden while a report is running, and also when the row list is empty.
        /// </summary>
        private bool ShowRowData => !ReportRunInProgress && ViewModel.Rows.Count > 0;

        /// <summary>
        /// Used to apply the max width and auto margins for center aligned tables.
        /// </summary>
        private string GetCssClassForTableAlignment()
        {
            // Without a report title the table gets no alignment class.
            if (!ViewModel.ReportTitleViewModel.HasTitle) { return ""; }

            return "align-center";
        }

        private void DataGridRenderService_OnStateHasChangedRequest(StateHasChangedRequestEventArgs eventArgs)
        {
            // Recalculation runs before StateHasChanged so that the render which follows already
            // sees the updated rows.
            if (eventArgs.ShouldRecalculateVisibleRows)
            {
                DataGridViewModelFactory.CalculateVisibleRows(ViewModel);
            }
            StateHasChanged();
        }

        void IDisposable.Dispose()
            => DataGridRenderService.StateHasChangedRequest -= DataGridRenderService_OnStateHasChangedRequest;

    }
}
