/*
 * Run button, placed either on the main-screen overlay or in the header, that starts a report
 * through the run service and stays disabled while a report is running. The disabled flag is set
 * by a click and also by the active report service's started and finished events, so every
 * instance follows runs started anywhere. In MainScreen mode the button is removed while disabled;
 * in Header mode it stays visible with the disabled attribute.
 */
using QuasaRia.Web.Core.Reports.ReportRunning;
using QuasaRia.WebReader.Components.DependencyInjection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace QuasaRia.WebReader.Components.Reports.RunReport
{
    public class RunReportButton : QuasaRiaServicesComponentBase, IDisposable
    {
        /// <summary>
        /// Selects the markup: MainScreen gives a larger primary button, Header a small outline
        /// button.
        /// </summary>
        public enum RunReportButtonLocation
        {
            MainScreen,
            Header
        }

        [Parameter, EditorRequired]
        public RunReportButtonLocation Location { get; set; }

        [Inject]
        private IActiveReportService activeReport { get; set; }
        [Inject]
        private IReportRunService reportRunService { get; set; }
        private readonly object locker = new object();

        /// <summary>
        /// Read and written under locker. It is true from a click or a started event until the
        /// finished event arrives.
        /// </summary>
        private bool isReportButtonDisabled;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (Location == RunReportButtonLocation.MainScreen)
            {
            // In MainScreen mode a disabled button is not rendered at all.
            if (!isReportButtonDisabled)
            {
                __builder.OpenElement(0, "button");
                __builder.AddAttribute(1, "data-testid", "runReportButton");
                __builder.AddAttribute(2, "title", "Run Report");
                __builder.AddAttribute(3, "type", "button");
                __builder.AddAttribute(4, "class", "btn run-report-button btn-fc-primary");
                __builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RunReport));
                __builder.AddMarkupContent(6, "<i class=\"run-report-icon fa-solid fa-play fa-lg mx-2\"></i> Run\n        ");
                __builder.CloseElement();
            }
            
            }
            else if (Location == RunReportButtonLocation.Header)
            {
                __builder.OpenElement(7, "button");
                __builder.AddAttribute(8, "data-testid", "runReportButton");
                __builder.AddAttribute(9, "title", "Run Report");
                __builder.AddAttribute(10, "type", "button");
                __builder.AddAttribute(11, "class", "btn run-report-button btn-sm btn-fc-outline-menu");
                __builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RunReport));
                // When the value is false, Blazor leaves the disabled attribute out, so the header
                // button is clickable.
                __builder.AddAttribute(13, "disabled", isReportButtonDisabled);
                __builder.AddMarkupContent(14, "\n        Run <i class=\"run-report-icon fa-solid fa-play mx-2\"></i>");
                __builder.CloseElement();
            }
        }
        /// <summary>
        /// OnParametersSet runs on every parameter update. Removing each handler before adding it
        /// keeps exactly one subscription, and removing a handler that was never added has no
        /// effect.
        /// </summary>
        protected override void OnParametersSet()
        {
            activeReport.OnReportStarted -= ReportStarted;
            activeReport.OnReportFinished -= ReportFinished;
            activeReport.OnReportStarted += ReportStarted;
            activeReport.OnReportFinished += ReportFinished;
        }

        /// <summary>
        /// The check and the set happen together under the lock, so a second click arriving before
        /// the run finishes returns without starting another run. Only ReportFinished clears the
        /// flag again.
        /// </summary>
        public async Task RunReport()
        {
            lock (locker)
            {
                if (isReportButtonDisabled)
                {
                    return;
                }

                isReportButtonDisabled = true;
            }

            // Renders the disabled state before the run starts.
            StateHasChanged();
            // Gives the server logic an opportunity to execute. Otherwise, the server logic won't get to run until the async action completes.
            await Task.Yield();
            await reportRunService.RunReport();
        }

        /// <summary>
        /// Re-enables the button when any report run finishes, including runs this instance did not
        /// start.
        /// </summary>
        private void ReportFinished(ReportFinishedEventArgs eventArgs)
        {
            lock (locker)
            {
                isReportButtonDisabled = false;
            }

            StateHasChanged();
        }

        /// <summary>
        /// Disables the button for runs started elsewhere. When this instance made the click, the
        /// flag is already true and this only re-renders.
        /// </summary>
        private void ReportStarted(ReportStartedEventArgs eventArgs)
        {
            lock (locker)
            {
                isReportButtonDisabled = true;
            }

            StateHasChanged();
        }

        /// <summary>
        /// Unsubscribes so the shared service stops calling StateHasChanged on a component that has
        /// been disposed.
        /// </summary>
        void IDisposable.Dispose()
        {
            activeReport.OnReportFinished -= ReportFinished;
            activeReport.OnReportStarted -= ReportStarted;
        }
    }
}
