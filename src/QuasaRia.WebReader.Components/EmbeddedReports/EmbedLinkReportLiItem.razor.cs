/*
 * Renders a dropdown list entry that opens a modal with an embeddable link for the currently open
 * report. Its visibility rule is the reverse of the browse-reports entry for report state: normal
 * view mode, a report open, and the cascaded theme flag set. StateHasChanged is subscribed to
 * report open and close so that visibility follows the active report, and those subscriptions are
 * removed on dispose. ShowDialog passes the active report to EmbedViewReportModalContent and puts
 * its name in the dialog title.
 */
using QuasaRia.Core.Reports;
using QuasaRia.Web.Core.Reports;
using QuasaRia.Web.Core.Reports.ReportRunning;
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.Themes;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace QuasaRia.WebReader.Components.EmbeddedReports;

public class EmbedLinkReportLiItem : QuasaRiaServicesComponentBase, IDisposable
{
    #region Properties

    [CascadingParameter] protected ThemeViewModel CurrentTheme { get; set; } = null!;

    #endregion Properties

    #region Private Properties

    [Inject] private IEmbeddedModeService embeddedModeService { get; set; } = null!;
    [Inject] private Blazored.Modal.Services.IModalService modalService { get; set; } = null!;
    [Inject] private IActiveReportService activeReportService { get; set; } = null!;

    /// <summary>
    /// Requires ReportIsOpen to be true, whereas EmbedLinkBrowseReportsLiItem requires it to be
    /// false, so at most one of the two entries shows at a time.
    /// </summary>
    private bool ShowListItem => embeddedModeService.ViewReportMode == QuasaRia.Web.Core.Reports.EmbeddedReport.ViewReportMode.Normal && activeReportService.ReportIsOpen && CurrentTheme.IsPritenex;

    #endregion Private Properties

    #region Lifecycle

    protected override void OnInitialized()
    {
        // These re-render hooks keep ShowListItem current as reports open and close.
        activeReportService.OnReportOpened += StateHasChanged;
        activeReportService.OnReportClosed += StateHasChanged;
    }

    public async Task ShowDialog()
    {
        var options = new Blazored.Modal.ModalOptions
        {
            Size = Blazored.Modal.ModalSize.Automatic,
            Position = Blazored.Modal.ModalPosition.Middle,
            DisableBackgroundCancel = true
        };
        var modalParameters = new Blazored.Modal.ModalParameters();
        // The parameter key comes from nameof, so renaming ReportToEmbed in the modal keeps this
        // binding in step.
        modalParameters.Add(nameof(EmbedViewReportModalContent.ReportToEmbed), activeReportService.Report);
        // Report is read at click time, so the dialog embeds whichever report is active when the
        // entry is clicked.
        var title = $"Embedded Report Link for {activeReportService.Report.Name}";
        // The click handler finishes only when the modal is closed.
        await modalService.Show<EmbedViewReportModalContent>(title, modalParameters, options).Result;
    }

    void IDisposable.Dispose()
    {
        // Unsubscribes both handlers so that a disposed component is not asked to re-render.
        activeReportService.OnReportOpened -= StateHasChanged;
        activeReportService.OnReportClosed -= StateHasChanged;
    }

    #endregion Lifecycle

    #region RenderTree

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (ShowListItem)
        {
            __builder.AddMarkupContent(0, "<li class=\"dropdown-divider\"></li>\n    ");
            __builder.OpenElement(1, "li");
            __builder.AddAttribute(2, "class", "dropdown-item cursor-pointer");
            __builder.AddAttribute(3, "title", "Copy the Embedded Report Link");
            // Bound to this component, which re-renders after the dialog closes.
            __builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowDialog));
            __builder.AddMarkupContent(5, "<i class=\"fa-regular fa-file-code fa-fw fa-lg\"></i>\n        &nbsp; Embed Report\n    ");
            __builder.CloseElement();
        }
    }

    #endregion RenderTree
}
