/*
 * Grey overlay over the data grid with a main-screen run button centred on it. It shows at first
 * load and hides as soon as a run starts. When a run finishes, the finished event decides whether
 * it returns: it reappears for a missing result, a cancelled run or a blank report run, and stays
 * hidden otherwise. Subscriptions made in OnInitialized are removed in Dispose.
 */
using QuasaRia.Web.Core.Reports.ReportRunning;
using QuasaRia.WebReader.Components.DependencyInjection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace QuasaRia.WebReader.Components.Reports.RunReport
{
    public class RunReportOverlay : QuasaRiaServicesComponentBase, IDisposable
    {
        [Inject]
        private IActiveReportService activeReport { get; set; }

        /// <summary>
        /// Set to true in OnInitialized, so the overlay shows before any report has been run.
        /// </summary>
        private bool renderComponent;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (renderComponent)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "datagrid-background");
                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "class", "centered-content");
                __builder.OpenComponent<RunReportButton>(4);
                __builder.AddComponentParameter(5, "Location", RunReportButton.RunReportButtonLocation.MainScreen);
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.AddMarkupContent(6, "<style>\n    .centered-content {\n        position: absolute;\n        left: 0;\n        right: 0;\n        top: 25%;\n        margin-left: auto;\n        margin-right: auto;\n        width: 200px; /* Need a specific value to work */\n    }\n\n    .datagrid-background {\n        background-color: gray;\n        opacity: 0.75;\n        width: 100%;\n        display: block;\n        position: absolute;\n        height: 100%;\n        top: 0;\n        left: 0;\n        right: 0;\n        z-index: 20; /* Display over table column headers */\n    }\n</style>");
        }

        protected override void OnInitialized()
        {
            activeReport.OnReportStarted += ReportStarted;
            activeReport.OnReportFinished += ReportFinished;
            renderComponent = true;
        }

        private void ReportStarted(ReportStartedEventArgs eventArgs)
        {
            renderComponent = false;
            StateHasChanged();
        }

        /// <summary>
        /// Starts from hidden, then picks one of three cases. A null OlapQueryResult shows the
        /// overlay. A cancelled run shows it. A completed run shows it only when IsBlankReportRun
        /// is set. For example, a cancelled run gives true, and a normal run that returns data
        /// gives false.
        /// </summary>
        private void ReportFinished(ReportFinishedEventArgs eventArgs)
        {
            renderComponent = false;

            if (eventArgs.OlapQueryResult is not null)
            {
                // If not a cancelled report, then show this overlay if the report is a blank report run.
                if (!eventArgs.OlapQueryResult.ReportCancelled)
                {
                    renderComponent = eventArgs.IsBlankReportRun;
                }
                else
                {
                    renderComponent = true;
                }
            }
            else
            {
                renderComponent = true;
            }

            StateHasChanged();
        }

        /// <summary>
        /// Unsubscribes so the shared service does not keep a disposed component alive or re-render
        /// it.
        /// </summary>
        void IDisposable.Dispose()
        {
            activeReport.OnReportFinished -= ReportFinished;
            activeReport.OnReportStarted -= ReportStarted;
        }
    }
}
