/*
 * Builds the root render tree by hand. Authentication state cascades to everything, then a
 * page-view tracker renders, then initialization state, site theme and modal support nest around
 * the router, so each routed page can read all of these cascading values. The router looks up
 * routes in this assembly. A matched route goes through AuthorizeRouteView with MainLayout as the
 * default layout. It shows the RedirectToLogin component when access is refused and a short
 * "Authorizing" message while the check is pending. An unmatched URL renders CatchAllRoutePage.
 */
using Blazored.Modal;
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.Initialization;
using QuasaRia.WebReader.Components.Security.RedirectToLogin;
using QuasaRia.WebReader.Components.Security.SSO;
using QuasaRia.WebReader.Components.Themes;
using QuasaRia.WebReader.WebApp.Layouts;
using QuasaRia.WebReader.WebApp.Pages;
using QuasaRia.Web.Core.ApplicationInsights;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace QuasaRia.WebReader.WebApp;

[Authorize] // By default all Razor Components will require the user to be authenticated (logged in)
public class App : QuasaRiaServicesComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Every builder call here gets a fixed sequence number that is unique within this method,
        // so the renderer can diff each render against the last one; reusing or computing these
        // numbers would break that diffing.
        builder.OpenComponent<CascadingAuthenticationState>(0);
        builder.AddAttribute(1, "ChildContent", new RenderFragment(authStateBuilder =>
        {
            authStateBuilder.OpenComponent<ApplicationInsightsTrackPageViewsComponent>(2);
            authStateBuilder.CloseComponent();
            authStateBuilder.AddMarkupContent(3, "\n\n    ");
            // Nesting order matters: a component can only read cascading values supplied by its
            // ancestors, so moving one of these wrappers inside another hides its value from the
            // components placed above it.
            authStateBuilder.OpenComponent<CascadingInitializationState>(4);
            authStateBuilder.AddAttribute(5, "ChildContent", new RenderFragment(initializationBuilder =>
            {
                initializationBuilder.OpenComponent<CascadingSiteTheme>(6);
                initializationBuilder.AddAttribute(7, "ChildContent", new RenderFragment(themeBuilder =>
                {
                    themeBuilder.OpenComponent<CascadingBlazoredModal>(8);
                    themeBuilder.AddAttribute(9, "ChildContent", new RenderFragment(modalBuilder =>
                    {
                        modalBuilder.OpenComponent<Router>(10);
                        modalBuilder.AddComponentParameter(11, "AppAssembly", typeof(App).Assembly);
                        // Found receives the RouteData of the matched page, including its route
                        // parameters, and hands it to AuthorizeRouteView, which checks the page's
                        // authorization attributes before rendering it.
                        modalBuilder.AddAttribute(12, "Found", new RenderFragment<Microsoft.AspNetCore.Components.RouteData>(routeData => routeBuilder =>
                        {
                            routeBuilder.OpenComponent<AuthorizeRouteView>(13);
                            routeBuilder.AddComponentParameter(14, "RouteData", routeData);
                            routeBuilder.AddComponentParameter(15, "DefaultLayout", typeof(MainLayout));
                            routeBuilder.AddAttribute(16, "NotAuthorized", new RenderFragment<AuthenticationState>(context => notAuthorizedBuilder =>
                            {
                                notAuthorizedBuilder.OpenComponent<RedirectToLogin>(17);
                                notAuthorizedBuilder.CloseComponent();
                            }));
                            routeBuilder.AddAttribute(18, "Authorizing", new RenderFragment(authorizingBuilder =>
                            {
                                authorizingBuilder.AddMarkupContent(19, "<div class=\"m-2\"><p>Authorizing ...</p></div>");
                            }));
                            routeBuilder.CloseComponent();
                        }));
                        modalBuilder.AddAttribute(20, "NotFound", new RenderFragment(notFoundBuilder =>
                        {
                            notFoundBuilder.OpenComponent<CatchAllRoutePage>(21);
                            notFoundBuilder.CloseComponent();
                        }));
                        modalBuilder.CloseComponent();
                    }));
                    themeBuilder.CloseComponent();
                }));
                initializationBuilder.CloseComponent();
            }));
            authStateBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
