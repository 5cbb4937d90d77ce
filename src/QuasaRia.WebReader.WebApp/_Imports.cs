using QuasaRia.WebReader.Components.DependencyInjection;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Rendering;

namespace QuasaRia.WebReader.WebApp;

/// <summary>
/// Carries the default attribute for components in this namespace; it renders nothing itself.
/// </summary>
[Authorize] // By default all Razor Components will require the user to be authenticated (logged in)
public class _Imports : QuasaRiaServicesComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
    }
}
