/*
 * Hosts the report page, showing a loader until the first report run finishes and then laying out
 * the breadcrumb, filter panels, title and data grid. OnInitialized subscribes to the active
 * report service's started and finished events, and Dispose removes both handlers. After
 * OnInitialized, those handlers are the only code here that changes the two view models, and each
 * ends with StateHasChanged so the page re-renders. The started handler clears the grid rows and
 * flags a run as in progress. The finished handler rebuilds the grid from a completed result and,
 * on the initial blank run, marks the report as loaded.
 */
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.ReportFilters;
using QuasaRia.WebReader.Components.Grid.ViewModels;
using Microsoft.AspNetCore.Components;
using QuasaRia.WebReader.Components.Notifications.ReportRun;
using QuasaRia.WebReader.Components.Notifications.ValidationMessages;
using QuasaRia.WebReader.Components.BrowserCurrentCulture;
using QuasaRia.Web.Core.Reports.ReportRunning;

namespace QuasaRia.WebReader.Components.Reports.Report;

#pragma warning disable BL0007 // Component parameters should be auto properties. This confuses the inject attribute
public class Report : QuasaRiaServicesComponentBase, IDisposable
{
    [Inject]
    private BrowserCurrentCultureService browserCurrentCultureService { get; set; } = null!;

    [Inject]
    private ValidationMessageNotifierService validationMessageNotifierService { get; set; } = null!;

    [Inject]
    private ReportRunNotifierService reportRunNotiferService { get; set; } = null!;

    [Inject]
    private IActiveReportService activeReport { get; set; } = null!;

    /// <summary>
    /// Holds whether the page is loaded, the report name for the browser title, and whether a run
    /// is active; it is created in OnInitialized.
    /// </summary>
    private ReportViewModel ViewModel = null!;

    /// <summary>
    /// Starts as an empty grid from BuildEmpty so the title and grid can bind before any run. It is
    /// replaced by a new instance each time a run completes without being cancelled, and children
    /// receive whichever instance is current at render time.
    /// </summary>
    private DataGridViewModel dataGridViewModel = null!;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The right-click menu is output before the loaded check, so it exists in both the loading
        // and the loaded states.
        __builder.OpenComponent<WebReader.Components.Grid.RightClickMenu.RightClickMenu>(0);
        __builder.CloseComponent();

        // ReportLoaded becomes true only in ReportFinished for the initial blank run, so until
        // that event the page shows the loading title and the DataGridLoader.
        if (ViewModel.ReportLoaded)
        {
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(1);
            __builder.AddAttribute(2, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.AddContent(3, "QuasaRia | ");
                __builder2.AddContent(4, ViewModel.ReportName);
            }
            ));
            __builder.CloseComponent();
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "ReportPageMain");
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "Breadcrumb d-flex");
            __builder.OpenComponent<WebReader.Components.Reports.Breadcrumb.ReportBreadcrumbTrail>(9);
            __builder.CloseComponent();
            __builder.AddMarkupContent(10, "\n            <div class=\"mx-auto\"></div>\n            ");
            __builder.OpenComponent<WebReader.Components.ReportFilters.CollapsedReportFilters.CollapsedReportFilterToggle>(11);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(12, "\n\n        ");
            __builder.OpenElement(13, "div");
            __builder.AddAttribute(14, "class", "ReportMain");
            __builder.OpenElement(15, "div");
            __builder.AddAttribute(16, "class", "AllEditableReportFilters Top shadow-sm");
            __builder.OpenComponent<WebReader.Components.ReportFilters.EditableReportFilters.AllEditableReportFilters>(17);
            // The same AllEditableReportFilters component is placed twice, once per dock location,
            // and the Location parameter tells each instance which slot it occupies. The CSS below
            // puts Top in the first grid row and Side across every row of the second column.
            __builder.AddComponentParameter(18, "Location", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(WebReader.Components.ReportFilters.ReportFiltersDockLocation.Top));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(19, "\n            ");
            __builder.OpenElement(20, "div");
            __builder.AddAttribute(21, "class", "AllCollapsedReportFilters");
            __builder.OpenComponent<WebReader.Components.ReportFilters.CollapsedReportFilters.AllCollapsedReportFilters>(22);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(23, "\n            ");
            __builder.OpenElement(24, "div");
            __builder.AddAttribute(25, "class", "ReportTitle");
            __builder.OpenComponent<WebReader.Components.Reports.ReportTitle.ReportTitle>(26);
            __builder.AddComponentParameter(27, "ViewModel", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(this.dataGridViewModel.ReportTitleViewModel));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(28, "\n            ");
            __builder.OpenElement(29, "div");
            __builder.AddAttribute(30, "class", "DataGrid");
            __builder.OpenComponent<WebReader.Components.Reports.RunReport.RunReportOverlay>(31);
            __builder.CloseComponent();
            __builder.AddMarkupContent(32, "\n                ");
            __builder.OpenComponent<WebReader.Components.Grid.DataGrid>(33);
            __builder.AddComponentParameter(34, "ViewModel", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(this.dataGridViewModel));
            // ReportRunInProgress is passed as a value, so the grid sees a change only when this
            // component re-renders, which the event handlers trigger through StateHasChanged.
            __builder.AddComponentParameter(35, "ReportRunInProgress", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(this.ViewModel.ReportRunInProgress));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(36, "\n            ");
            __builder.OpenElement(37, "div");
            __builder.AddAttribute(38, "class", "AllEditableReportFilters Side shadow-sm");
            __builder.OpenComponent<WebReader.Components.ReportFilters.EditableReportFilters.AllEditableReportFilters>(39);
            __builder.AddComponentParameter(40, "Location", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(WebReader.Components.ReportFilters.ReportFiltersDockLocation.Side));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(41);
            __builder.AddAttribute(42, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.AddContent(43, "QuasaRia Reader | Loading Report");
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(44, "\n    ");
            __builder.OpenComponent<WebReader.Components.Grid.DataGridLoader>(45);
            __builder.CloseComponent();
        }

        // The report grid has four rows, holding the top filters, collapsed filters, title and
        // data grid, and the side filters span every row in column two. The class names here must
        // match those set on the divs above.
        __builder.AddMarkupContent(46, "<style>\n    div.ReportPageMain {\n        height: 100%;\n        display: grid;\n        grid-template-rows: auto minmax(200px, 1fr);\n        grid-template-columns: none;\n    }\n\n    div.BreadCrumb {\n        grid-row: 1 / span 1;\n    }\n\n    div.ReportMain {\n        grid-row: 2 / span 1; /* This cssgrid is also a child of ReportPageMain cssgrid */\n        display: grid;\n        grid-template-rows: auto auto auto 1fr;\n        grid-template-columns: 1fr auto;\n        background-color: var(--fc-card);\n    }\n\n    div.AllEditableReportFilters.Top {\n        grid-row: 1 / span 1;\n        grid-column: 1 / span 1;\n    }\n\n    div.AllEditableReportFilters.Side {\n        height: 100%;\n        grid-row: 1 / span 99; /* span all rows in grid */\n        grid-column: 2 / span 1;\n    }\n\n    div.AllCollapsedReportFilters {\n        grid-row: 2 / 3;\n        grid-column: 1 / span 1;\n    }\n\n    div.ReportTitle {\n        grid-row: 3 / span 1;\n        grid-column: 1 / span 1;\n        /* position: relative;\n        height: 100%;\n        width: 100%;\n        overflow: auto; */\n    }\n\n    div.DataGrid {\n        grid-row: 4 / span 1;\n        grid-column: 1 / span 1;\n        position: relative;\n        height: 100%;\n        width: 100%;\n        overflow: auto;\n    }\n</style>");
    }

    /// <summary>
    /// Both view models are created before the event subscriptions, so a handler that fires right
    /// away has objects to update. The subscriptions are paired with the removals in Dispose.
    /// </summary>
    protected override void OnInitialized()
    {
        ViewModel = new ReportViewModel();
        dataGridViewModel = DataGridViewModelFactory.BuildEmpty();
        activeReport.OnReportStarted += ReportStarted;
        activeReport.OnReportFinished += ReportFinished;
    }

    /// <summary>
    /// This runs after every render, not only the first, so any render with no run in progress
    /// dismisses the run notification, including the initial one.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        if (!ViewModel.ReportRunInProgress)
        {
            reportRunNotiferService.DismissReportRunNotification();
        }
    }

    /// <summary>
    /// Clears the existing rows so that stale results are not shown during the new run, then
    /// re-renders to show the in-progress state.
    /// </summary>
    private void ReportStarted(ReportStartedEventArgs eventArgs)
    {
        dataGridViewModel.ClearRowData();
        ViewModel.ReportRunInProgress = true;
        StateHasChanged();
    }

    /// <summary>
    /// Order matters here. The run flag is cleared first, the grid is rebuilt only from a non-null,
    /// non-cancelled result, and the loaded state is set afterwards so that validation messages are
    /// read from the freshly built grid. A cancelled run keeps the grid that ReportStarted cleared,
    /// so no rows are shown.
    /// </summary>
    private void ReportFinished(ReportFinishedEventArgs eventArgs)
    {
        ViewModel.ReportRunInProgress = false;

        if (eventArgs.OlapQueryResult is not null && !eventArgs.OlapQueryResult!.ReportCancelled)
        {
            // Report SQL can set Current Culture for the database thus we need to grab the client's 
            // WebAssembly Current Culture and send it to the services to proccess the report run
            browserCurrentCultureService.SetCultureInfoCurrentCulture();
            // The factory builds a new grid view model from the query result and the active
            // report, and it replaces the previous one entirely.
            var gridBuilder = new DataGridViewModelFactory(eventArgs.OlapQueryResult!, activeReport.Report!);
            dataGridViewModel = gridBuilder.Build();
        }

        // Only the initial blank run switches the page from the loader to the report layout and
        // sets ReportName for the page title; later runs leave ReportName unchanged.
        if (eventArgs.IsInitialBlankReportRun)
        {
            ViewModel.ReportLoaded = true;
            ViewModel.ReportName = activeReport.Report.Name;

            // Validation messages are shown as a notification only on the initial blank run, not
            // on later runs.
            if (dataGridViewModel.ValidationMessages.Any())
            {
                validationMessageNotifierService.ShowMessagesAsNotification(dataGridViewModel.ValidationMessages);
            }
        }

        StateHasChanged();
    }

    /// <summary>
    /// Removing both handlers stops the service from calling into this component after it leaves
    /// the page, and from keeping it reachable through its event delegates.
    /// </summary>
    void IDisposable.Dispose()
    {
        activeReport.OnReportFinished -= ReportFinished;
        activeReport.OnReportStarted -= ReportStarted;
    }
}
#pragma warning restore BL0007 // Component parameters should be auto properties
