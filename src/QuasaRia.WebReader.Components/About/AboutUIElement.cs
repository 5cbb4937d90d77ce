/*
 * Renders an About trigger, either as a clickable list item or as a button, chosen by the required
 * view mode. Both forms bind their click to ShowDialog. ShowDialog opens AboutModal through the
 * modal service with a custom layout and a fade animation, then waits until the modal closes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace QuasaRia.WebReader.Components.About;

public class AboutUIElement : QuasaRia.WebReader.Components.DependencyInjection.QuasaRiaServicesComponentBase
{
    [Inject]
    private Blazored.Modal.Services.IModalService modalService { get; set; }

    /// <summary>
    /// Required parameter to set the display method of the About component
    /// </summary>
    [Parameter, EditorRequired]
    public AboutUIElementViewMode AboutUIElementViewMode { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A mode value outside the two handled members renders nothing at all.
        if (this.AboutUIElementViewMode == AboutUIElementViewMode.LiElement)
        {
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "cursor-pointer");
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowDialog));
            builder.AddMarkupContent(3, "<span class=\"dropdown-item\" title=\"About\"><i class=\"fa-solid fa-circle-info fa-fw fa-lg\"></i>&nbsp; About\n        </span>");
            builder.CloseElement();
        }
        else if (AboutUIElementViewMode == AboutUIElementViewMode.Button)
        {
            // Sequence numbers carry on from the other branch, so the two branches never share
            // numbers during Blazor's diffing.
            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "class", "btn btn-sm btn-fc-outline-menu me-2 nav-button");
            builder.AddAttribute(6, "title", "About");
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowDialog));
            builder.AddMarkupContent(8, "\n        About &nbsp;\n        <i class=\"fa-solid fa-circle-info fa-fw\"></i>");
            builder.CloseElement();
        }
    }

    public async Task ShowDialog()
    {
        Blazored.Modal.ModalOptions modalOptions = new Blazored.Modal.ModalOptions()
            {
                UseCustomLayout = true,
                AnimationType = Blazored.Modal.ModalAnimationType.FadeInOut
            };

        // The title is left empty, and the custom layout option set above is passed along with it.
        var modalReference = modalService.Show<AboutModal>(string.Empty, modalOptions);

        // Result completes only when the modal is closed, so the click handler's task stays
        // pending for as long as the dialog is open.
        await modalReference.Result;
    }
}
