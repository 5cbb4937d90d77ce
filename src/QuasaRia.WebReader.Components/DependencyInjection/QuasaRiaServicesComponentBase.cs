/*
 * Base class for Blazor components that need scope-bound context around every lifecycle entry
 * point. Parameter setting, event handling and after-render all go through
 * InvokeWithThreadLocalFieldsSet. That method sets the culture, sets the logging context
 * properties and injects the IoC scope before running the work. It clears the scope afterwards,
 * even when the work fails. Exceptions other than NavigationException are routed to ErrorHandler
 * instead of being rethrown.
 */
#nullable disable

using System;
using System.Threading.Tasks;
using QuasaRia.WebReader.Components.BrowserCurrentCulture;
using QuasaRia.WebReader.Components.ErrorHandling;
using QuasaRia.Web.Core.DependencyInjection;
using Microsoft.AspNetCore.Components;

namespace QuasaRia.WebReader.Components.DependencyInjection;

/// <summary>
///     Inherit from this class to use the IOC container in Blazor components. It handles setting the context properties needed by the IOC container and setting the
///     current culture.
/// </summary>
public class QuasaRiaServicesComponentBase : ComponentBase, IHandleEvent, IHandleAfterRender
{
    /// <summary>
    /// Lets after-render report firstRender as true exactly once per component instance.
    /// </summary>
    private bool hasCalledOnAfterRender;

    [Inject]
    private IocContainerProvider IocContainerProvider { get; set; }

    [Inject]
    private BrowserCurrentCultureService BrowserCurrentCultureService { get; set; }

    [Inject]
    private ContextPropertyService ContextPropertyService { get; set; }

    [Inject]
    private ErrorHandler ErrorHandler { get; set; }

    public override Task SetParametersAsync(ParameterView parameters) => InvokeWithThreadLocalFieldsSet(() => base.SetParametersAsync(parameters));

    Task IHandleEvent.HandleEventAsync(EventCallbackWorkItem callback, object arg) => InvokeWithThreadLocalFieldsSet(async () =>
    {
        // The callback is started and the component rendered before awaiting, so any synchronous
        // state change appears immediately. It renders again once the task completes.
        var task = callback.InvokeAsync(arg);
        StateHasChanged();

        try
        {
            await task;
        }
        catch (OperationCanceledException) when (task.IsCanceled)
        {
            // A cancelled event task is ignored without a re-render, as ComponentBase does.
            return;
        }
        StateHasChanged();
    });

    Task IHandleAfterRender.OnAfterRenderAsync() => InvokeWithThreadLocalFieldsSet(() =>
    {
        // Read before being set, so only the first call sees true.
        var firstRender = !hasCalledOnAfterRender;
        hasCalledOnAfterRender = true;

        OnAfterRender(firstRender);
        return OnAfterRenderAsync(firstRender);
    });

    private async Task InvokeWithThreadLocalFieldsSet(Func<Task> func)
    {
        try
        {
            BrowserCurrentCultureService.SetCultureInfoCurrentCulture();
            this.ContextPropertyService.SetProperties();

            // Injected after the culture and properties are set and before the delegate runs, so
            // code inside the delegate can resolve services from this scope.
            IocContainerProvider.InjectScopeForCurrentContext();

            await func();
        }
        catch (Exception e) when (e is not NavigationException)
        {
            // Handled exceptions are not rethrown, so the returned task completes normally for the
            // caller.
            this.ErrorHandler.OnError(e, true);
        }
        finally
        {
            // Clearing in finally stops this scope from leaking into later work on the same
            // context, whether the delegate succeeded, failed or was cancelled.
            IocContainerProvider.ClearScopeForCurrentContext();
        }
    }
}
