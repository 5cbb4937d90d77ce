/*
 * Runs a drill through chosen from the toolbar against the single selected grid cell.
 * OnDrillThroughClick shows a wait cursor and turns the selected cell into an OLAP tuple.
 * ExecuteDrillThrough then dispatches by type. URL drill throughs are evaluated, validated and
 * opened in a new tab. Report drill throughs open the target report, let the plugin prepare it,
 * store the event arguments under this circuit, and open a new tab whose URL carries the event id.
 * Exceptions inside ExecuteDrillThrough are logged and shown as a page notification instead of
 * propagating.
 */
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.DrillThroughs;
using QuasaRia.Core.Olap.Reports.DrillThroughs.Urls;
using QuasaRia.Core.Olap.Reports.EventArgs;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.SharedClientServices.DrillThrough;
using QuasaRia.Web.Core.DependencyInjection;
using QuasaRia.Web.Core.Reports.ReportOpening;
using QuasaRia.Web.Core.Reports.ReportRunning;
using QuasaRia.WebReader.Components.Grid.CellSelection;
using QuasaRia.WebReader.Components.Notifications;
using QuasaRia.WebReader.Components.Notifications.ValidationMessages;
using QuasaRia.WebReader.Components.Url;
using QuasaRia.WebReader.Components.WaitCursor;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
namespace QuasaRia.WebReader.Components.DrillThrough;

/// <summary>
/// Scoped service for handling execution of a drill through from the context of the
/// currently open report tied to the circuitId
/// </summary>
public class DrillThroughService
{
    private readonly SelectedCellsService selectedCellsService;
    private readonly IActiveReportService activeReportService;
    private readonly ValidationMessageNotifierService validationMessageNotifierService;
    private readonly IReportOpeningService reportOpeningService;
    /// <summary>
    /// Holds the prepared event arguments under the event id that is also placed in the opened
    /// report URL.
    /// </summary>
    private readonly DrillThroughEventStore drillThroughEventStore;
    private readonly PageNotificationsService pageNotificationsService;
    private readonly NewTabService newTabService;
    private readonly WaitCursorService waitCursorService;
    private readonly UrlGenerator urlGenerator;
    private readonly CircuitInfoProvider circuitInfoProvider;
    private readonly ILogger<DrillThroughService> logger;

    public DrillThroughService(
        SelectedCellsService selectedCellsService,
        IActiveReportService activeReportService,
        ValidationMessageNotifierService validationMessageNotifierService,
        IReportOpeningService reportOpeningService,
        DrillThroughEventStore drillThroughEventStore,
        PageNotificationsService pageNotificationsService,
        NewTabService newTabService,
        WaitCursorService waitCursorService,
        UrlGenerator urlGenerator,
        CircuitInfoProvider circuitInfoProvider,
        ILogger<DrillThroughService> logger)
    {
        this.selectedCellsService = selectedCellsService;
        this.activeReportService = activeReportService;
        this.validationMessageNotifierService = validationMessageNotifierService;
        this.reportOpeningService = reportOpeningService;
        this.drillThroughEventStore = drillThroughEventStore;
        this.pageNotificationsService = pageNotificationsService;
        this.newTabService = newTabService;
        this.waitCursorService = waitCursorService;
        this.urlGenerator = urlGenerator;
        this.circuitInfoProvider = circuitInfoProvider;
        this.logger = logger;
    }

    public async Task OnDrillThroughClick(DrillThroughBase drillThrough)
    {
        // await using disposes the wait cursor on every exit from this method, including the early
        // return below.
        await using var webWaitCursor = await waitCursorService.CreateWebWaitCursor();

        // Gives null when nothing is selected; a drill through needs exactly one cell.
        var selectedCell = selectedCellsService.SelectedCells.SingleOrDefault();
        if (selectedCell is null)
        {
            logger.LogWarning("SelectedCellsService had no SelectedCells during OnDrillThroughClick. Cannot execute drill through.");
            return;
        }

        // The tuple is built outside ExecuteDrillThrough's try block, so a failure here is not
        // turned into a page notification.
        var tuple = DrillThroughTupleObtainer.GetDrillThroughTuple(selectedCell);
        await ExecuteDrillThrough(drillThrough, tuple);
    }

    /// <summary>
    /// Picks the dropdown icon markup by drill-through type: a link icon for URL drill throughs and
    /// a file icon for report drill throughs. Any other subclass throws.
    /// </summary>
    public static MarkupString GenerateIcon(DrillThroughItemViewModel drillThroughItemViewModel)
    {
        if (drillThroughItemViewModel.DrillThrough is DrillThroughToUrl)
        {
            return (MarkupString)"<i class=\"fa-solid fa-link fa-fw\"></i>";
        }
        else if (drillThroughItemViewModel.DrillThrough is DrillThroughToReport)
        {
            return (MarkupString)"<i class=\"fa-regular fa-file fa-fw\"></i>";
        }

        throw new NotImplementedException(drillThroughItemViewModel.DrillThrough.GetType().FullName);
    }

    #region Private methods

    private async Task ExecuteDrillThrough(DrillThroughBase drillThrough, OlapTuple selectedTuple)
    {
        try
        {
            // Each branch returns after it runs, so only an unrecognised subtype reaches the
            // throw. That exception is caught below and ends as an error notification.
            if (drillThrough is DrillThroughToUrl drillThroughToUrl)
            {
                await ExecuteDrillThroughToUrl(selectedTuple, drillThroughToUrl);
                return;
            }

            if (drillThrough is DrillThroughToReport drillThroughToReport)
            {
                await ExecuteDrillThroughToReport(selectedTuple, drillThroughToReport);
                return;
            }

            throw new NotImplementedException(drillThrough.GetType().FullName);
        }
        catch (Exception ex)
        {
            // The message mentions pop-ups because both successful paths end by opening a new
            // browser tab.
            logger.LogError(ex, "Drill Through Failed");
            var errorMessage = "Could not perform the drill through. Ensure pop-ups are not blocked for this site.";
            pageNotificationsService.AddErrorNotification("Drill Through Failed", errorMessage, ex);
        }
    }

    private async Task ExecuteDrillThroughToReport(OlapTuple selectedTuple, DrillThroughToReport drillThroughToReport)
    {
        // Get, unlike the TryGet used in DrillThroughCurrentReportService, expects the active
        // report to have the drill-through plugin.
        var plugin = activeReportService.Report.PluginManager.Get<DrillThroughPlugin>();
        // The event arguments capture the drill through, the selected tuple and the source report
        // before the target report is opened.
        var drillThroughEventArgs = new DrillThroughEventArgs(drillThroughToReport, selectedTuple, activeReportService.Report);
        var result = reportOpeningService.Open(drillThroughToReport.TargetReportId);
        if (result.IsSuccess)
        {
            // The order matters: the target report is attached first, the plugin prepares it, the
            // arguments are stored, and only then is the URL built and opened.
            drillThroughEventArgs.SetTargetReport(result.OlapReport!);
            plugin.PrepareForDrillThroughToReport(drillThroughEventArgs);
            // Saved under this circuit's id before the tab opens. The entry stays until
            // RetrieveAndDelete claims it by Id or the circuit's entries are cleared.
            drillThroughEventStore.Save(circuitInfoProvider.CircuitId, drillThroughEventArgs);
            var url = urlGenerator.BuildOpenReportUrlForDrillThrough(drillThroughToReport.TargetReportId, drillThroughEventArgs.Id);
            await newTabService.NavigateToUrlInNewTab(url);
        }
        else
        {
            // On failure, the opening service's own error message is shown and no entry is stored.
            pageNotificationsService.AddErrorNotification("Drill Through Failed", result.ErrorMessage);
        }
    }

    private async Task ExecuteDrillThroughToUrl(OlapTuple selectedTuple, DrillThroughToUrl drillThroughToUrl)
    {
        // The evaluator works against the active report, so the URL is resolved from the selected
        // tuple in that report's context.
        var result = DrillThroughToUrlValidator.ValidateDrillThrough(
            new DrillThroughToUrlEvaluator(activeReportService.Report),
            drillThroughToUrl,
            selectedTuple);

        if (result.IsValid)
        {
            // A URL the helper rejects is shown in the error text and never opened.
            if (!ReportDrillThroughHelper.IsHttpOrHttpsUrl(result.Url))
            {
                pageNotificationsService.AddErrorNotification("Drill Through Failed", "Only http or https addresses can be opened: '" + result.Url + "'.");
                return;
            }

            // Url! relies on a valid result always carrying a URL.
            await newTabService.NavigateToUrlInNewTab(result.Url!);
        }
        else
        {
            // An invalid result carries validation messages instead of a URL, and these are shown
            // as notifications.
            NotifyValidationMessages(result.ValidationMessages!);
        }
    }

    private void NotifyValidationMessages(IEnumerable<Core.Validation.ValidationMessage> validationMessages)
    {
        validationMessageNotifierService.ShowMessagesAsNotification(validationMessages);
    }

    #endregion Private methods
}
