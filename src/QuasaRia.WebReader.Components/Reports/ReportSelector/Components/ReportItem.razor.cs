/*
 * Renders one report entry of the report selector, as a card or a list row depending on the shared
 * view model's ItemDisplayMode, and handles the entry's two interactions. Clicking the icon, name
 * or row first checks whether the same report is already open in this tab, asking the user through
 * the browser's confirm dialog. It then navigates client-side to the report's URL under a wait
 * cursor. Clicking the bookmark toggles the favourite flag through the shared view model and then
 * sends the item's resulting flag to the popular-reports service. Tooltips and search-mode
 * captions are built by joining the names from the item's file and folder path.
 */
using QuasaRia.WebReader.Components.Reports.ReportSelector.ViewModels;
using QuasaRia.WebReader.Components.WaitCursor;
using QuasaRia.Web.Core.Reports.ReportRunning;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Linq;
using System.Threading.Tasks;
using QuasaRia.Core.Reports;
using QuasaRia.SharedClientServices.PopularUserReports;
using QuasaRia.SharedClientServices.ReportSelector;
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.Helpers;
using QuasaRia.WebReader.Components.Themes;
using QuasaRia.WebReader.Components.Url;

namespace QuasaRia.WebReader.Components.Reports.ReportSelector.Components
{
    public class ReportItem : QuasaRiaServicesComponentBase
    {
        #region Parameters and Cascaded Parameters

        /// <summary>
        /// Shared by every entry in the selector; it supplies the display mode and search text that
        /// choose the layout, and it owns the favourite toggle.
        /// </summary>
        [Parameter, EditorRequired]
        public ReportSelectorViewModel ViewModel { get; set; }

        [Parameter, EditorRequired]
        public ReportSelectorItemViewModel Item { get; set; }

        /// <summary>
        /// Must be cascaded by an ancestor, because both icon methods read IsPritenex from it
        /// without a null check.
        /// </summary>
        [CascadingParameter]
        public ThemeViewModel ThemeViewModel { get; set; }
        #endregion

        #region Injected Services

        [Inject]
        private IJSRuntime javascriptRuntime { get; set; }

        [Inject]
        private IActiveReportService activeReportService { get; set; }

        [Inject]
        private IPopularUserReportsClientService popularUserReportsService { get; set; }

        [Inject]
        private WaitCursorService waitCursorService { get; set; }

        [Inject]
        private NavigationManager navManager { get; set; }

        [Inject]
        private UrlGenerator urlGenerator { get; set; }
        #endregion

        #region Rendering

        /// <summary>
        /// Each branch uses its own range of sequence numbers (0–34 for cards, 35–65 for rows), and
        /// each number stays tied to one source position, which Blazor's diff relies on to match
        /// frames between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A display mode other than CardView or ListView renders only the trailing style
            // element.
            if (ViewModel.ItemDisplayMode == ReportSelectorItemDisplayMode.CardView)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "card-item");

                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "item-card-header");

                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "d-flex");
                // The empty mx-auto span absorbs the free width of the flex row, pushing the
                // bookmark to the right edge of the card header.
                builder.AddMarkupContent(6, "<span class=\"mx-auto\"></span>\n                ");
                builder.OpenElement(7, "span");
                builder.AddAttribute(8, "class", "pt-2 pe-2 cursor-pointer hover-grow ");
                builder.AddAttribute(9, "title", "Toggle Report as a Favourite");
                builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleFavouriteReport));
                builder.OpenElement(11, "i");
                builder.AddAttribute(12, "class", "fa-regular fa-bookmark fa-lg favourite-icon " + FavouriteIconCssClass());
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(13, "\n\n            ");
                builder.OpenElement(14, "i");
                builder.AddAttribute(15, "class", "py-1 card-icon " + GetReportIconLarge() + " cursor-pointer");
                builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ItemClicked));
                builder.AddAttribute(17, "title", GetFileAndFolderPath());
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(18, "\n\n        <hr class=\"no-margin\">\n\n        ");

                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "item-card-text report cursor-pointer");
                builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ItemClicked));
                builder.AddAttribute(22, "title", GetFileAndFolderPath());
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "item-card-text-wrapper");
                builder.OpenElement(25, "span");
                builder.AddAttribute(26, "class", "report-name");
                builder.AddContent(27, Item.Name);
                builder.CloseElement();
                // Any non-null SearchText, even an empty one, counts as search mode; the caption
                // then shows the folder path the report lives in instead of its summary.
                if (ViewModel.SearchText != null)
                {
                    builder.OpenElement(28, "span");
                    builder.AddAttribute(29, "class", "report-summary");
                    builder.AddMarkupContent(30, "\n                        in ");
                    builder.AddContent(31, GetFolderPath());
                    builder.CloseElement();
                }
                else if (!string.IsNullOrEmpty(Item.SummaryText))
                {
                    builder.OpenElement(32, "span");
                    builder.AddAttribute(33, "class", "report-summary");
                    builder.AddContent(34, Item.SummaryText);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (ViewModel.ItemDisplayMode == ReportSelectorItemDisplayMode.ListView)
            {
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "list-item");

                builder.OpenElement(37, "span");
                builder.AddAttribute(38, "class", "cursor-pointer overflow-hidden");
                builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ItemClicked));
                builder.AddAttribute(40, "title", GetFileAndFolderPath());
                builder.OpenElement(41, "span");
                builder.AddAttribute(42, "class", "m-2 list-icon " + GetReportIconSmall());
                builder.CloseElement();
                builder.AddMarkupContent(43, "\n\n            ");
                builder.OpenElement(44, "b");
                builder.AddContent(45, Item.Name);
                builder.CloseElement();
                if (ViewModel.SearchText != null)
                {
                    builder.OpenElement(46, "span");
                    builder.AddAttribute(47, "class", "report-summary");
                    builder.AddMarkupContent(48, "\n                    &nbsp; in ");
                    builder.AddContent(49, GetFolderPath());
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(50, "span");
                    builder.AddAttribute(51, "class", "report-summary");
                    builder.AddMarkupContent(52, "\n                    &nbsp; ");
                    builder.AddContent(53, Item.SummaryText);
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.AddMarkupContent(54, "\n\n        ");
                // This empty span grows to fill the gap between the name and the bookmark, so the
                // whole width of the row stays clickable.
                builder.OpenElement(55, "span");
                builder.AddAttribute(56, "class", "cursor-pointer grow-fill");
                builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ItemClicked));
                builder.AddMarkupContent(58, "\n            &nbsp; ");
                builder.CloseElement();

                builder.AddMarkupContent(59, "\n\n        ");
                builder.OpenElement(60, "span");
                builder.AddAttribute(61, "class", "p-2 cursor-pointer hover-grow ");
                builder.AddAttribute(62, "title", "Toggle Report as a Favourite");
                builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleFavouriteReport));
                builder.OpenElement(64, "i");
                builder.AddAttribute(65, "class", "fa-regular fa-bookmark fa-lg favourite-icon " + FavouriteIconCssClass());
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.AddMarkupContent(66, "<style></style>");
        }
        #endregion

        #region UI Methods

        private string GetReportIconSmall()
        {
            // The Pritenex theme uses Line Awesome classes, and every other theme uses Font Awesome.
            // The small icon is the fixed-width 2x size used in list rows.
            if (!ThemeViewModel.IsPritenex)
            {
                return "fa-solid fa-file-lines fa-fw fa-2x";
            }
            return "las la-file-alt la-fw la-2x";
        }
        private string GetReportIconLarge()
        {
            if (!ThemeViewModel.IsPritenex)
            {
                return "fa-regular fa-file-lines fa-4x";
            }
            return "las la-file-alt la-4x";
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// The open-report check runs before the wait cursor is created, so no cursor shows while
        /// the confirm dialog waits. The cursor is disposed when the method exits, after NavigateTo
        /// has been called. forceLoad false keeps navigation inside the Blazor router, and replace
        /// false adds a browser history entry.
        /// </summary>
        private async Task ItemClicked()
        {
            await CheckCurrentReport(Item.Id);

            await using var wait = await waitCursorService.CreateWebWaitCursor();
            var url = urlGenerator.BuildOpenReportUrl(Item.Id);
            navManager.NavigateTo(url, forceLoad: false, replace: false);
        }

        /// <summary>
        /// Builds the tooltip text. For folders A and B holding report R, it gives A, B and R
        /// joined by UIHelpers.FileFolderSeparator, in the order the item returns them.
        /// </summary>
        private string GetFileAndFolderPath()
        {
            return string.Join(
                UIHelpers.FileFolderSeparator,
                Item.GetFileAndFolderPath().Select(x => x.Name));
        }

        /// <summary>
        /// Same join over the folders only, used for the "in …" caption shown in search mode.
        /// </summary>
        private string GetFolderPath()
        {
            return string.Join(
                UIHelpers.FileFolderSeparator,
                Item.GetFolderPath().Select(x => x.Name));
        }


        /// <summary>
        /// The view model is updated before the server call, and Item.IsUserFavouriteReport is read
        /// only afterwards, so the service receives whatever value ToggleFavourite left on the
        /// item.
        /// </summary>
        private async Task ToggleFavouriteReport()
        {
            await using var wait = await waitCursorService.CreateWebWaitCursor();
            ViewModel.ToggleFavourite(Item);
            await popularUserReportsService.UpdateFavouriteReport(Item.Id, Item.IsUserFavouriteReport);
        }

        /// <summary>
        /// Adds "favourited" only for favourites; the viewer's stylesheet colours
        /// .favourite-icon.favourited, and the empty string leaves the bookmark in its default
        /// colour.
        /// </summary>
        private string FavouriteIconCssClass()
        {
            if (!Item.IsUserFavouriteReport)
            {
                return "";
            }
            return "favourited";
        }

        /// <summary>
        /// Does nothing unless a report is open and its Id equals reportId.
        /// </summary>
        private async Task CheckCurrentReport(Guid reportId)
        {
            if (!activeReportService.ReportIsOpen)
            {
                return;
            }
            var openReport = activeReportService.Report;
            if (openReport.Id != reportId)
            {
                return;
            }

            // Calls the browser's window.confirm with the message as its single argument; the call
            // completes once the user answers and yields true for OK.
            var result = await javascriptRuntime.InvokeAsync<bool>("confirm",
            [
                $"The selected report is already open on this tab.{Environment.NewLine}" +
                $"Click OK to open it again{Environment.NewLine}" +
                $"Click Cancel to return to the report"
            ]);
            // OK closes the active report, so the navigation that follows in ItemClicked opens it
            // afresh.
            if (result)
            {
                activeReportService.CloseReport();
            }
        }
        #endregion
    }
}
