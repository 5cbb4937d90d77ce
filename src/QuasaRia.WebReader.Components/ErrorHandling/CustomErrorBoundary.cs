using QuasaRia.Core.Exceptions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace QuasaRia.WebReader.Components.ErrorHandling;

/// <summary>
/// Error boundary that sends caught exceptions to ErrorHandler and shows ErrorAlert in place of the
/// child content.
/// </summary>
public class CustomErrorBoundary : ErrorBoundary
{
    [Inject]
    private ErrorHandler ErrorHandler { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (CurrentException is null)
        {
            // Sequence numbers differ between the branches so the content and the alert are never
            // diffed against each other.
            builder.AddContent(0, ChildContent);
        }
        else
        {
            builder.OpenComponent<ErrorAlert>(1);
            builder.AddAttribute(2, nameof(ErrorAlert.ErrorMessage), ErrorHandler.GenerateUserMessage(CurrentException));
            builder.CloseComponent();
        }
    }

    protected override Task OnErrorAsync(Exception ex)
    {
        ErrorHandler.OnError(ex, true);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Manually triggers the registered error handler for this custom error boundary.
    /// Work around for the fact that async code in child components cannot trigger the error boundary - technically
    /// they still fire it, but the user impact of the error state is lost.
    ///
    /// For more details, see https://github.com/dotnet/aspnetcore/issues/18343 .
    /// </summary>
    public async Task NotifyErrorAsync(Exception ex)
    {
        // Child components call this from async code to get the same handling as a render error;
        // the boundary itself does not switch to its error state.
        await OnErrorAsync(ex);
    }
}
