/*
 * Wraps each inbound activity on a Blazor circuit so that the per-user state is prepared before
 * the activity's own handler runs. For each activity it marks the user session as active, applies
 * the browser culture, sets context properties and attaches the dependency injection scope, in
 * that order, and then calls the next handler in the pipeline. The scope is detached again
 * afterwards, whether the activity succeeds or throws.
 */
namespace QuasaRia.WebReader.WebApp.CircuitHandlers;

using System.Diagnostics.CodeAnalysis;
using QuasaRia.Web.Core.DependencyInjection;
using QuasaRia.WebReader.Components.BrowserCurrentCulture;
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.Security.Authentication;
using Microsoft.AspNetCore.Components.Server.Circuits;

[ExcludeFromCodeCoverage]
public class InboundActivityCircuitHandler : CircuitHandler
{
    private readonly IocContainerProvider iocContainerProvider;
    private readonly BrowserCurrentCultureService browserCurrentCultureService;
    private readonly ContextPropertyService contextPropertyService;
    private readonly UserSessionService userSessionService;

    public InboundActivityCircuitHandler(IocContainerProvider iocContainerProvider,
                                         BrowserCurrentCultureService browserCurrentCultureService,
                                         ContextPropertyService contextPropertyService,
                                         UserSessionService userSessionService)
    {
        this.iocContainerProvider = iocContainerProvider;
        this.browserCurrentCultureService = browserCurrentCultureService;
        this.contextPropertyService = contextPropertyService;
        this.userSessionService = userSessionService;
    }

    public override Func<CircuitInboundActivityContext, Task> CreateInboundActivityHandler(
        Func<CircuitInboundActivityContext, Task> next)
    {
        return async context =>
               {
                   try
                   {
                       // Every inbound activity counts as user activity, so the session is
                       // extended before any other work.
                       userSessionService.KeepSessionAlive();
                       browserCurrentCultureService.SetCultureInfoCurrentCulture();
                       contextPropertyService.SetProperties();
                       // The scope is attached last, just before next, so that code running inside
                       // the activity can resolve services from it.
                       iocContainerProvider.InjectScopeForCurrentContext();
                       await next(context);
                   }
                   finally
                   {
                       // This runs in finally so that the scope is removed even when next throws.
                       iocContainerProvider.ClearScopeForCurrentContext();
                   }
               };
    }
}
