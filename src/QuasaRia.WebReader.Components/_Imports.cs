using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.JSInterop;
using QuasaRia.SharedClientServices.Authentication;
using QuasaRia.SharedClientServices.RepositoryServerProvider;
using QuasaRia.WebReader.Components;
using QuasaRia.Core.DataObjects;
namespace QuasaRia.WebReader.Components
{
    /// <summary>
    /// Renders nothing. It derives from QuasaRiaServicesComponentBase, the base the components in
    /// this namespace also inherit in their markup.
    /// </summary>
    public class _Imports : QuasaRia.WebReader.Components.DependencyInjection.QuasaRiaServicesComponentBase
    {
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
        }
    }
}
