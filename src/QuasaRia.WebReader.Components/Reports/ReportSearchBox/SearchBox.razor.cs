using QuasaRia.SharedClientServices.ReportSelector;
using Microsoft.JSInterop;
using QuasaRia.WebReader.Components.Url;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace QuasaRia.WebReader.Components.Reports.ReportSearchBox;

/// <summary>
///     AutoComplete search box for reports.
/// </summary>
public partial class SearchBox : IAsyncDisposable
{
    /// <summary>
    /// URL generator to open a report.
    /// </summary>
    [Inject]
    private UrlGenerator urlGenerator { get; set; }

    /// <summary>
    /// Used to navigate to URLs
    /// </summary>
    [Inject]
    private NavigationManager navigationManager { get; set; }

    /// <summary>
    /// Used to query for report names and IDs for the AutoComplete list.
    /// </summary>
    [Inject]
    private ReportAndFolderService reportAndFolderService { get; set; }

    /// <summary>
    /// Used to load custom JavaScript code for AutoComplete.
    /// </summary>
    [Inject]
    private IJSRuntime jsRuntime { get; set; }

    /// <summary>
    ///  Custom Boostrap 5 AutoComplete JS module.
    /// 
    ///  This was used as an alternative to custom code to get AutoComplete to work because
    ///  we were unable to get the default Bootstrap5 JS to connect both of its events.
    ///  
    ///  At the time the specific events used were different. The code was based off util.js
    ///  from the base solution, but updated to reflect modern day standards and to make it smaller.
    /// </summary>
    private IJSObjectReference? module;

    /// <summary>
    /// Token source passed to the service and JS calls; cancelled when the component is disposed.
    /// </summary>
    private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

    /// <summary>
    /// The AutoComplete source - reports and ids
    /// </summary>
    private ICollection<ReportSelectorItemViewModel>? reports;

    /// <summary>
    /// Text entered into the search box.
    /// </summary>
    public string? SearchText { get; set; }

    /// <summary>
    /// Reference passed to JS callback.
    /// </summary>
    private DotNetObjectReference<SearchBox> componentRef;


    protected override void OnParametersSet()
    {
        // A new reference is created on every parameter set; only the latest one is kept for
        // disposal.
        componentRef = DotNetObjectReference.Create(this);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            if (firstRender)
            {
                // Leaves early if the component was disposed before the first render completed.
                cancellationTokenSource.Token.ThrowIfCancellationRequested();

                // do this in two steps so that we definitely know that the reports have been loaded
                // from the response and the source has been bound to before rendering
                await this.LoadReports();
                // Loading can outlast the component, so cancellation is checked again before
                // touching JS.
                cancellationTokenSource.Token.ThrowIfCancellationRequested();

                // Null when loading hit ObjectDisposedException; the JS module is not imported in
                // that case.
                if (this.reports is not null)
                {
                    this.module = await jsRuntime.InvokeAsync<IJSObjectReference>("import", cancellationTokenSource.Token,
                        "./_content/QuasaRia.WebReader.Components/Bootstrap5Autocomplete.js");

                    await this.InitializeSearchBox();

                    // Re-renders after the async setup so the box reflects the initialised state.
                    this.StateHasChanged();
                }
            }
        }
        // service has been disposed so we cannot continue
        catch (OperationCanceledException)
        {
        }
        // token source has been disposed along with the component
        catch (ObjectDisposedException)
        {
        }
    }

    private async Task InitializeSearchBox()
    {
        var config = new AutocompleteConfig
        {
            Items = this.reports.Select(x => new AutocompleteSourceItem
            {
                Label = x.Name,
                Value = x.Id.ToString()
            }).ToList(),
            FullWidth = true
        };

        // Passes componentRef so the JS side can call OnItemSelected.
        await this.module!.InvokeAsync<object>("InitAutocomplete",
            cancellationTokenSource.Token,
            "#reportSearchBox",
            config,
            this.componentRef);
    }

    /// <summary>
    /// Loads reports from data source.
    /// </summary>
    /// <returns></returns>
    private async Task LoadReports()
    {
        try
        {
            // Only Reports is kept; folders are not offered in the autocomplete.
            this.reports = (await this.reportAndFolderService.GetFoldersAndReportsForUser(cancellationTokenSource.Token)).Reports;
        }
        // service has been disposed so we cannot continue
        catch (ObjectDisposedException) { }
    }

    /// <summary>
    /// AutoComplete item selected.
    /// </summary>
    /// <param name="idStr">The string representation of the selected item ID.</param>
    [JSInvokable]
    public void OnItemSelected(string idStr)
    {
        // Guid.Parse throws on a value that is not a GUID, and Single below throws unless exactly
        // one loaded report has that id.
        var id = Guid.Parse(idStr);
        var selected = this.reports.Single(x => x.Id == id);

        var url = this.urlGenerator.BuildOpenReportUrl(id);
        // Client-side navigation without a full page reload.
        this.navigationManager.NavigateTo(url, forceLoad: false);

        // Clears the bound text, which takes effect on the next render.
        this.SearchText = null;
    }


    public async ValueTask DisposeAsync()
    {
        //Cancel any outstanding requests
        cancellationTokenSource.Cancel();
        // Cancel comes before Dispose so pending service and JS calls receive cancellation first.
        cancellationTokenSource.Dispose();

        if (this.module is not null)
        {
            try
            {
                // Disposing the module can fail once the circuit is gone, so errors are ignored.
                await module.DisposeAsync();
            }
            catch (Exception)
            {
            }
        }

        try
        {
            // dispose of js
            this.componentRef?.Dispose();
        }
        catch (Exception)
        {
            // ignored we  are disposing
        }
    }
}
