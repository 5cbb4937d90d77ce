/*
 * Modal body that shows a loading indicator until the user's folders, reports and preferences have
 * been fetched, then renders the report selector inside a custom error boundary. Fetching starts
 * only after the first render, so the modal appears at once with "Loading Reports". The two
 * results are combined into one options object, and StateHasChanged swaps the view. Disposing
 * cancels the token passed to the folder and report fetch.
 */
using QuasaRia.SharedClientServices.ReportSelector;
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.ErrorHandling;
using QuasaRia.WebReader.Components.Loading;
using QuasaRia.WebReader.Components.Preferences;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace QuasaRia.WebReader.Components.Reports.OpenReport
{
    public class SelectReportItemViewModalContent : QuasaRiaServicesComponentBase, IDisposable
    {
        /// <summary>
        /// Cancelled and disposed in Dispose, so closing the modal while the folder and report
        /// request is running can cancel that request.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        private ReportSelector.ViewModels.ReportSelectorOptions reportSelectorOptions;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // reportSelectorOptions stays null until the first-render load in OnAfterRenderAsync
            // completes, so this check chooses between the selector and the loading indicator.
            if (reportSelectorOptions is not null)
            {
            __builder.OpenComponent<CustomErrorBoundary>(0);
            __builder.AddAttribute(1, "ChildContent", (RenderFragment)((__builder2) => {
                __builder2.OpenComponent<QuasaRia.WebReader.Components.Reports.ReportSelector.Components.ReportSelector>(2);
                __builder2.AddComponentParameter(3, "Options", reportSelectorOptions);
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
            }
            else
            {
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "centered-content mt-4");
            __builder.OpenComponent<LoadingComponent>(6);
            __builder.AddComponentParameter(7, "Text", "Loading Reports");
            __builder.CloseComponent();
            __builder.CloseElement();
            }
            __builder.AddMarkupContent(8, "<style>\n    div.centered-content {\n        display: flex;\n        justify-content: center;\n    }\n</style>");
        }
        
        [Inject]
        private UserPreferencesService userPreferencesService { get; set; }
        [Inject]
        private ReportAndFolderService reportAndFolderService { get; set; }
        
		/// <summary>
		/// Loads only on the first render; later renders skip the block. The fetches run one after
		/// the other, folders and reports first, then preferences, and only the first receives the
		/// token. StateHasChanged is required because assigning state in OnAfterRenderAsync does
		/// not trigger a render by itself.
		/// </summary>
		protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Stops before any request is sent if cancellation has already been requested.
                cancellationTokenSource.Token.ThrowIfCancellationRequested();
                var foldersAndReportsResult = await this.reportAndFolderService.GetFoldersAndReportsForUser(cancellationTokenSource.Token);
                var userPreferences = await this.userPreferencesService.GetUserPreferences();
                reportSelectorOptions = new ReportSelector.ViewModels.ReportSelectorOptions
                {
                    FoldersAndReports = foldersAndReportsResult,
                    ItemDisplayMode = userPreferences.ReportSelectorItemDisplayMode
                };
                
                StateHasChanged();
            }
        }
        
        void IDisposable.Dispose()
        {
            cancellationTokenSource.Cancel();
            cancellationTokenSource.Dispose();
        }
    }
}
