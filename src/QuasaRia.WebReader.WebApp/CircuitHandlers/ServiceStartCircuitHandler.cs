/*
 * Adds no circuit behaviour of its own and exists so that its constructor's dependencies get
 * created.
 */
using QuasaRia.WebReader.Components.DrillThrough;
using QuasaRia.WebReader.Components.Notifications.ReportRun;
using QuasaRia.WebReader.Components.ReportFilters;

namespace QuasaRia.WebReader.WebApp.CircuitHandlers;

using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Components.Server.Circuits;

[ExcludeFromCodeCoverage]
public class ServiceStartCircuitHandler : CircuitHandler // ReSharper disable once ClassNeverInstantiated.Global
{
    /// <summary>
    /// The body is empty because only the injection matters: dependency injection must build the
    /// three services to build this handler, so their constructors run when a circuit's handlers
    /// are created.
    /// </summary>
    public ServiceStartCircuitHandler(ReportRunNotifierService reportRunNotifierService,
                                      DrillThroughCurrentReportService drillThroughCurrentReportService,
                                      SelectionUrlUpdaterService selectionUrlUpdaterService)
    {
    }
}
