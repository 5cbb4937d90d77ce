/*
 * Copies filter changes of the open report into the browser address, but only when the report is
 * viewed in embedded mode. It listens to the active report service: on open it registers a
 * selection-changed handler on the report, and on close or disposal it removes that handler again.
 * Each change to a single-dimension selection becomes one query parameter, keyed by the
 * dimension's unique name, with the selected member codes as its value. The address is rewritten
 * by a replace navigation that does not reload the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Olap.Selections.Variables;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.EventArgs;
using QuasaRia.Web.Core.Reports.ReportRunning;
using QuasaRia.WebReader.Components.EmbeddedReports;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;

namespace QuasaRia.WebReader.Components.ReportFilters;

public class SelectionUrlUpdaterService : IDisposable
{
    private readonly IActiveReportService activeReportService;
    private readonly NavigationManager navigationManager;
    private readonly IEmbeddedModeService embeddedModeService;
    private readonly ILogger<SelectionUrlUpdaterService> logger;
    /// <summary>
    /// Holds the report the handler was added to, so the handler is removed from that same
    /// instance.
    /// </summary>
    private OlapReport activeReport;

    public SelectionUrlUpdaterService(
        IActiveReportService activeReportService,
        NavigationManager navigationManager,
        IEmbeddedModeService embeddedModeService,
        ILogger<SelectionUrlUpdaterService> logger)
    {
        this.activeReportService = activeReportService;
        this.navigationManager = navigationManager;
        this.embeddedModeService = embeddedModeService;
        this.logger = logger;
        activeReportService.OnReportOpened += ActiveReportService_OnReportOpened;
        activeReportService.OnReportClosed += ActiveReportService_OnReportClosed;
    }

    private void ActiveReportService_OnReportClosed()
    {
        // Needs an earlier open event, since activeReport is only assigned there.
        activeReport.SelectionChanged.Remove(OnSelectionChanged);
    }

    private void ActiveReportService_OnReportOpened()
    {
        activeReport = activeReportService.Report;
        activeReport.SelectionChanged.Add(OnSelectionChanged, 0);
    }

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs args)
    {
        // Outside embedded mode the address is left untouched.
        if (embeddedModeService.ViewReportMode != Web.Core.Reports.EmbeddedReport.ViewReportMode.Embedded)
        {
            return;
        }

        try
        {
            // Other selection kinds do not change the address.
            if (args.ChangedSelection is SingleDimensionSelection singleDimSelection)
            {
                var queryKey = singleDimSelection.Dimension.UniqueName;
                var memberStrings = new List<string>();
                // An empty selection gives an empty value, so the key stays in the query as an
                // empty parameter rather than being removed. A negated selection starts with the
                // <Negate> marker, so negated members with codes A and B give <Negate>,A,B.
                if (!singleDimSelection.IsEmpty)
                {
                    if (singleDimSelection.Negate)
                    {
                        memberStrings.Add("<Negate>");
                    }

                    memberStrings.AddRange(singleDimSelection.SelectedMembers.Select(m => m.CodeValue.GetValueAsString()));
                }

                var queryValue = string.Join(',', memberStrings);
                RewriteUrl(queryKey, queryValue);
            }
        }
        catch (Exception ex)
        {
            // The error is logged and not rethrown, so a failed address update does not propagate
            // out of the selection-changed handler.
            logger.LogError(ex, "Failed to update URL for selection change on Dimension {Dimensions}"
                , string.Join(",", args.ChangedSelection.DimensionNames));
        }
    }

    private void RewriteUrl(string queryKey, string queryValue)
    {
        var uri = new Uri(navigationManager.Uri, UriKind.Absolute);
        var path = uri.GetLeftPart(UriPartial.Path);
        var queryParameters = QueryHelpers.ParseQuery(uri.Query);
        // The indexer replaces every earlier value for the key, so repeated keys collapse into
        // one.
        queryParameters[queryKey] = queryValue; // Update or set the query parameter
        var newUri = QueryHelpers.AddQueryString(path, queryParameters);
        logger.LogDebug("Updating browser address from {CurrentUri} to {NewUri}", uri, newUri);
        // replace: true overwrites the current history entry, so filter changes do not add
        // back-button steps.
        navigationManager.NavigateTo(newUri, forceLoad: false, replace: true);
    }

    public void Dispose()
    {
        // The handler is removed only if a report was ever opened.
        if (activeReport is not null)
        {
            ActiveReportService_OnReportClosed();
        }
        activeReportService.OnReportOpened -= ActiveReportService_OnReportOpened;
        activeReportService.OnReportClosed -= ActiveReportService_OnReportClosed;
    }
}
