/*
 * Marks a finished report run's dependency telemetry as failed where needed and attaches
 * properties and metrics drawn from its query result. A missing result marks failure and adds
 * nothing more, while an exception marks failure but the result's details are still recorded.
 * Every value is passed to the Safe helpers as a lambda, so each read of the result happens inside
 * those helpers.
 */
using System.Linq;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Statistics;
using QuasaRia.SharedClientServices.Logging;
using QuasaRia.Web.Core.Reports.ReportRunning;
using Microsoft.ApplicationInsights.DataContracts;

namespace QuasaRia.Web.Core.ApplicationInsights;

public static class ReportRunOperationTelemetryEnricher
{
    public static void EnrichReportRunOperationTelemetry(ReportFinishedEventArgs args,
        DependencyTelemetry reportRunOperationTelemetry)
    {
        // With no query result there is nothing to describe, so the run is marked failed and
        // enrichment stops here.
        if (args.OlapQueryResult == null)
        {
            reportRunOperationTelemetry.Success = false;
            return;
        }

        if (args.ReportRunException != null)
        {
            reportRunOperationTelemetry.Success = false;
        }

        EnrichTelemetryEvent(args.OlapQueryResult, reportRunOperationTelemetry);
    }

    private static void EnrichTelemetryEvent(OlapQueryResult olapQueryResult,
        DependencyTelemetry reportRunOperationTelemetry)
    {
        reportRunOperationTelemetry.AddPropertySafe("IsSchemaQuery", () => olapQueryResult.ReportSpec.IsSchemaQuery.ToString());
        reportRunOperationTelemetry.AddPropertySafe("ReportCancelled",() => olapQueryResult.ReportCancelled.ToString());
        // A cancelled run records only the two properties above; the row, column and engine-time
        // metrics are skipped.
        if (olapQueryResult.ReportCancelled)
        {
            return;
        }
        reportRunOperationTelemetry.AddMetricSafe("NumberRows", () => olapQueryResult.SizeOfResult);
        reportRunOperationTelemetry.AddMetricSafe("NumberColumns", () => olapQueryResult.ColumnHeaders.Count);
        reportRunOperationTelemetry.AddMetricSafe("TotalEngineTimeSeconds", () =>
        {
            // Keeps the Statistic entries and picks the one whose Stage is "Total Engine Time".
            // SingleOrDefault throws if more than one matches, and when none matches the lambda
            // yields null.
            var totalEngineTimeStatistic = olapQueryResult.Statistics
                .Where(x => x is Statistic)
                .Cast<Statistic>()
                .SingleOrDefault(x => x.Stage.Equals("Total Engine Time"));

            return totalEngineTimeStatistic?.Elapsed.TotalSeconds;
        });
    }
}
