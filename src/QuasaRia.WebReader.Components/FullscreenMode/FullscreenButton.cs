/*
 * Renders a Maximize or Minimize toolbar button that asks FullscreenService to enter or leave
 * browser fullscreen. A click does not flip the button's own state; isFullscreen changes only when
 * the service raises FullscreenModeChanged from the browser, so the label follows the real state
 * even when the user leaves fullscreen another way. Nothing renders in embedded mode, and the
 * subscription made in OnInitialized is removed in Dispose.
 */
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.EmbeddedReports;
using QuasaRia.Web.Core.Reports.EmbeddedReport;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace QuasaRia.WebReader.Components.FullscreenMode;

public class FullscreenButton : QuasaRia.WebReader.Components.DependencyInjection.QuasaRiaServicesComponentBase, IDisposable
{
    [Inject] private IEmbeddedModeService embeddedMode { get; set; }
    [Inject] private FullscreenService fullscreenService { get; set; }

    /// <summary>
    /// Shows whether we're in fullscreen mode or not
    /// </summary>
    private bool isFullscreen;

    /// <summary>
    /// This is read at every render, so it reflects whatever mode the embedded-mode service holds
    /// at that moment.
    /// </summary>
    private bool RenderComponent => embeddedMode.ViewReportMode != ViewReportMode.Embedded;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!RenderComponent)
        {
            return;
        }

        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "nav-button");

        // The two branches use distinct sequence numbers, so the diffing treats the two buttons as
        // different elements.
        if (isFullscreen)
        {
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "title", "Exit Fullscreen Mode ");
            builder.AddAttribute(4, "type", "button");
            builder.AddAttribute(5, "class", "btn btn-sm btn-fc-outline-menu");
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleFullscreen));
            builder.AddMarkupContent(7, "\n                Minimize &nbsp; <i class=\"fa-solid fa-down-left-and-up-right-to-center fa-lg\"></i>");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "title", "Enter Fullscreen Mode");
            builder.AddAttribute(10, "type", "button");
            builder.AddAttribute(11, "class", "btn btn-sm btn-fc-outline-menu");
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleFullscreen));
            builder.AddMarkupContent(13, "\n                Maximize &nbsp; <i class=\"fa-solid fa-up-right-and-down-left-from-center fa-lg\"></i>");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Called every time the user enters or exits full screen mode (including opening devtools)
        fullscreenService.FullscreenModeChanged += OnFullscreenModeChanged;
    }

    /// <summary>
    /// Toggle fullscreen mode 
    /// </summary>
    private async Task ToggleFullscreen()
    {
        // Chooses the call from the last state the browser reported, not from a local toggle.
        if (isFullscreen)
        {
            await fullscreenService.ExitFullscreen();
        }
        else
        {
            await fullscreenService.RequestFullscreen();
        }
    }

    /// <summary>
    /// For example, if the browser reports true while isFullscreen is already true, the field is
    /// rewritten but no render is requested.
    /// </summary>
    private void OnFullscreenModeChanged(object? sender, FullscreenChangeEventArgs eventArgs)
    {
        // Only re-render if the event args value is different to the existing value, to prevent
        //   a glitch when the user exits fullscreen mode.
        var shouldRenderState = isFullscreen != eventArgs.IsFullscreen;
        isFullscreen = eventArgs.IsFullscreen;

        if (shouldRenderState)
        {
            StateHasChanged();
        }
    }

    void IDisposable.Dispose()
    {
        fullscreenService.FullscreenModeChanged -= OnFullscreenModeChanged;
    }
}
