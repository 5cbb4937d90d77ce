/*
 * Renders a plain button that copies the Text parameter to the browser clipboard when clicked. The
 * click handler calls the browser's navigator.clipboard.writeText through the injected JS runtime,
 * and ButtonText sets the label.
 */
using QuasaRia.WebReader.Components.DependencyInjection;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System.Threading.Tasks;

namespace QuasaRia.WebReader.Components.Helpers
{
    public class CopyToClipboard : QuasaRiaServicesComponentBase
    {
        [Inject]
        private IJSRuntime JSRuntime { get; set; } = default!;

        [Parameter, EditorRequired]
        public string Text { get; set; } = default!;

        [Parameter]
        public string ButtonText { get; set; } = "Copy to Clipboard";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", "btn btn-fc-primary");
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, WriteTextToClipboard));
            builder.AddContent(4, ButtonText);
            builder.CloseElement();
        }

        private async Task WriteTextToClipboard()
        {
            // The JS call is awaited, so a rejected clipboard write surfaces as an exception from
            // the click handler instead of being dropped silently.
            await JSRuntime.InvokeVoidAsync("navigator.clipboard.writeText", Text);
        }
    }
}
