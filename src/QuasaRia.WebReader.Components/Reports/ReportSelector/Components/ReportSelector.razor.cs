/*
 * Hosts the report browser. It builds one ReportSelectorViewModel from Options and hands that same
 * instance to the folder side panel, breadcrumb trail and result area, so all of them read and
 * change shared state. The view model asks for re-rendering through its StateHasChangedRequest
 * event, which is wired to StateHasChanged on initialisation and unhooked in Dispose. A non-null
 * SearchText switches the header and result area into search mode; otherwise the current folder's
 * children are shown. The header also toggles between card and list layouts, saving the choice in
 * user preferences, and clears the recently opened list.
 */
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.Preferences;
using QuasaRia.WebReader.Components.Reports.ReportSelector.ViewModels;
using QuasaRia.WebReader.Components.Reports.ReportSelector.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Threading.Tasks;
using QuasaRia.SharedClientServices.PopularUserReports;

namespace QuasaRia.WebReader.Components.Reports.ReportSelector.Components
{
    public class ReportSelector : QuasaRiaServicesComponentBase, IDisposable
    {
        #region Properties

        /// <summary>
        /// Created once in OnInitialized; a later change to Options does not rebuild it.
        /// </summary>
        private ReportSelectorViewModel viewModel;
        #endregion

        #region Parameters and Injected Services

        [Parameter, EditorRequired]
        public ReportSelectorOptions Options { get; set; }

        [Inject]
        private UserPreferencesService userPreferencesService { get; set; }

        [Inject]
        private IPopularUserReportsClientService popularUserReportsService { get; set; }
        #endregion

        #region Lifecycle Events

        /// <summary>
        /// OnInitialized runs once per component instance, before the first render, so viewModel is
        /// set whenever BuildRenderTree runs.
        /// </summary>
        protected override void OnInitialized()
        {
            viewModel = new ReportSelectorViewModel(Options);
            // This subscription lets view model changes made through child components re-render
            // the whole selector.
            viewModel.StateHasChangedRequest += StateHasChanged;
        }
        #endregion

        #region Rendering

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "report-selector p-1");
            builder.AddAttribute(2, "data-testid", "ReportSelector");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "report-selector-folder-panel");
            builder.OpenComponent<FolderSidePanel>(5);
            builder.AddComponentParameter(6, "ReportSelectorViewModel", viewModel);
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(7, "\n\n    ");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "report-selector-header d-flex align-items-center");
            // In search mode the header shows how many entries SearchResults holds.
            if (viewModel.SearchText != null)
            {
                builder.OpenElement(10, "span");
                builder.AddMarkupContent(11, "<i class=\"fa-solid fa-magnifying-glass\"></i>&nbsp; ");
                builder.AddContent(12, viewModel.SearchResults.Count);
                builder.AddMarkupContent(13, " items(s) found\n            ");
                builder.CloseElement();
            }
            if (viewModel.ShowClearRecentsButton)
            {
                builder.OpenElement(14, "button");
                builder.AddAttribute(15, "class", "btn btn-sm btn-fc-secondary");
                builder.AddAttribute(16, "title", "Clear your recently opened reports");
                builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClearRecentlyOpenedReports));
                builder.AddMarkupContent(18, "<i class=\"fa-solid fa-xmark\"></i>&nbsp; Clear\n            ");
                builder.CloseElement();
            }
            builder.AddMarkupContent(19, "<div class=\"mx-auto\"></div>\n\n        ");

            builder.OpenElement(20, "input");
            builder.AddAttribute(21, "class", "search form-control");
            builder.AddAttribute(22, "placeholder", "Search");
            builder.AddAttribute(23, "title", "Search");
            // Together with the oninput binder and SetUpdatesAttributeName, this is an expanded
            // two-way binding. Every keystroke assigns SearchText, and the renderer is told that
            // the browser already updates the value attribute, so it does not overwrite text being
            // typed.
            builder.AddAttribute(24, "value", BindConverter.FormatValue(viewModel.SearchText));
            builder.AddAttribute(25, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => viewModel.SearchText = value, viewModel.SearchText));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.AddMarkupContent(26, "\n\n        ");
            builder.OpenElement(27, "i");
            // GetIconClasses picks the icon from the current mode, so an unknown mode throws here
            // during rendering.
            builder.AddAttribute(28, "class", "ms-3 " + GetIconClasses() + " fa-2x cursor-pointer hover-grow");
            builder.AddAttribute(29, "title", "Toggle Card/List View");
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleCardListView));
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(31, "\n\n    ");
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "report-selector-detail-line");
            builder.OpenComponent<BreadcrumbTrail>(34);
            builder.AddComponentParameter(35, "ViewModel", viewModel);
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(36, "\n\n    ");
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "report-selector-results");
            // Search results replace the folder listing; otherwise the item viewer receives
            // CurrentFolder.Children as the entries to display.
            if (viewModel.SearchText != null)
            {
                builder.OpenComponent<ReportSelectorSearchResults>(39);
                builder.AddComponentParameter(40, "ViewModel", viewModel);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<ReportSelectorItemViewer>(41);
                builder.AddComponentParameter(42, "ViewModel", viewModel);
                builder.AddComponentParameter(43, "ItemsToShow", viewModel.CurrentFolder.Children);
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(44, "\n\n\n\n");
            // The grid has three rows: 50px, 50px and the remaining height (at least 200px). The
            // folder panel spans all three rows in the first column, while the header, breadcrumb
            // line and results stack in the second column.
            builder.AddMarkupContent(45, """
                <style>
                    .report-selector {
                        display: grid;
                        align-items: center;
                        grid-template-rows: 50px 50px minmax(200px, 1fr);
                        grid-template-columns: auto 1fr;
                        grid-column-gap: 20px;
                        height: 100%;
                    }

                    .report-selector-folder-panel {
                        grid-row: 1 / span 3;
                        grid-column: 1;
                        height: 100%;
                    }

                    .report-selector-header {
                        grid-row: 1 / span 1;
                        grid-column: 2;
                    }

                    .report-selector-detail-line {
                        grid-row: 2 / span 1;
                        grid-column: 2;
                    }

                    .report-selector-results {
                        grid-row: 3 / span 1;
                        height: 100%;
                        grid-column: 2;
                        overflow-y: auto;
                    }

                    input.search {
                        max-width: 300px;
                    }

                    .rounded-border-shadow {
                        border: 1px solid lightgray;
                        border-radius: var(--fc-border-radius);
                        box-shadow: 0 .125rem .25rem rgba(0,0,0,.075);
                    }
                </style>
                """);
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// The mode is flipped locally first. The preferences are then read, changed and saved as a
        /// whole, so the stored value is the mode after the toggle.
        /// </summary>
        private async Task ToggleCardListView()
        {
            viewModel.ToggleCardListView();
            var preferences = await userPreferencesService.GetUserPreferences();
            preferences.ReportSelectorItemDisplayMode = viewModel.ItemDisplayMode;
            await userPreferencesService.SaveUserPreferences(preferences);
        }

        /// <summary>
        /// The local list is cleared only after the server call completes; if that call throws, the
        /// recent entries stay on screen.
        /// </summary>
        private async Task OnClearRecentlyOpenedReports()
        {
            await popularUserReportsService.ClearRecentlyOpenedReports();
            viewModel.RecentlyOpenedFolderItemViewModel.Children.Clear();
            StateHasChanged();
        }
        #endregion

        #region UI Properties

        private string GetIconClasses()
        {
            return viewModel.ItemDisplayMode switch
            {
                ReportSelectorItemDisplayMode.CardView => "fa-solid fa-table-list",
                ReportSelectorItemDisplayMode.ListView => "fa-solid fa-table-cells-large",
                _ => throw new NotImplementedException(viewModel.ItemDisplayMode.ToString())
            };
        }
        #endregion

        public void Dispose()
        {
            // Unhooks the handler added in OnInitialized, so the view model no longer calls
            // StateHasChanged on a disposed component.
            viewModel.StateHasChangedRequest -= StateHasChanged;
        }
    }
}
