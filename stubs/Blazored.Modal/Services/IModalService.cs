// Stand-in for Blazored.Modal's IModalService.
using Microsoft.AspNetCore.Components;

namespace Blazored.Modal.Services
{
    /// <summary>
    /// Opens modals; they are rendered by the CascadingBlazoredModal of the same scope.
    /// </summary>
    public interface IModalService
    {
        IModalReference Show<TComponent>(string title, ModalOptions options) where TComponent : IComponent;

        IModalReference Show<TComponent>(string title, ModalParameters parameters, ModalOptions options) where TComponent : IComponent;
    }
}
