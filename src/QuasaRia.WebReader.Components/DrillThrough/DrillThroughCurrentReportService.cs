/*
 * Keeps the list of drill throughs that the currently open report offers, and rebuilds it each
 * time the active report service raises OnReportOpened. A rebuild first resets the list to empty.
 * If the report has a drill-through plugin with at least one definition, it asks
 * ReportDrillThroughHelper for the valid ones and keeps only their DrillThrough objects. Dispose
 * removes the event subscription.
 */
using QuasaRia.Core.ApiClient.RepositoryObjects;
using QuasaRia.Core.Olap.Reports;
using QuasaRia.Core.Olap.Reports.DrillThroughs;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.SharedClientServices.DrillThrough;
using QuasaRia.Web.Core.Reports.ReportRunning;
using Microsoft.Extensions.Logging;

namespace QuasaRia.WebReader.Components.DrillThrough;

public class DrillThroughCurrentReportService : IDisposable
{
    private readonly IActiveReportService activeReportService;
    private readonly QuasaRiaServerRepositoryObjectsApi repositoryObjectsApi;
    private readonly ILoggerFactory loggerFactory;

    public DrillThroughCurrentReportService(IActiveReportService activeReportService, QuasaRiaServerRepositoryObjectsApi repositoryObjectsApi, ILoggerFactory loggerFactory)
    {
        this.activeReportService = activeReportService;
        this.repositoryObjectsApi = repositoryObjectsApi;
        this.loggerFactory = loggerFactory;

        // The list is filled only by this handler, so it holds null until the first report is
        // opened after construction.
        this.activeReportService.OnReportOpened += RebuildAvailableReportDrillThroughs;
    }

    public IEnumerable<DrillThroughBase> AvailableReportDrillThroughs { get; private set; } = null!;

    private void RebuildAvailableReportDrillThroughs()
    {
        // Resetting first means a report with no plugin or no definitions leaves an empty list
        // rather than the previous report's drill throughs.
        AvailableReportDrillThroughs = [];
        if (activeReportService.Report.PluginManager.TryGet<DrillThroughPlugin>(out var drillThroughPlugin)
            && drillThroughPlugin.DrillThroughCollection.Any())
        {
            var logger = loggerFactory.CreateLogger(typeof(DrillThroughCurrentReportService));
            var validDrillThroughExtendedPropsList = new ReportDrillThroughHelper(drillThroughPlugin, repositoryObjectsApi, logger)
                .GetAllValidDrillThroughsForReport();
            // Select is deferred, so the projection runs again each time a caller enumerates the
            // list.
            AvailableReportDrillThroughs = validDrillThroughExtendedPropsList
                .Select(x => x.DrillThrough);
        }
    }

    public void Dispose()
    {
        // Unsubscribing stops the active report service from holding this instance and calling
        // into it after disposal.
        activeReportService.OnReportOpened -= RebuildAvailableReportDrillThroughs;
    }
}
