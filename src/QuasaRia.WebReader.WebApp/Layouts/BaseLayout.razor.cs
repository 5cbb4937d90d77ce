/*
 * Places the page notifications component and the wait cursor component ahead of the page body for
 * every page that uses this layout, and requires an authorized user.
 */
using QuasaRia.WebReader.Components.Notifications;
using QuasaRia.WebReader.Components.WaitCursor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace QuasaRia.WebReader.WebApp.Layouts;

[Authorize]
public class BaseLayout : LayoutComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers 0 to 4 stay fixed so Blazor can match these parts between renders.
        builder.OpenComponent<PageNotifications>(0);
        builder.CloseComponent();
        builder.AddMarkupContent(1, "\n");
        builder.OpenComponent<WebWaitCursorComponent>(2);
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");
        builder.AddContent(4, Body);
    }
}
