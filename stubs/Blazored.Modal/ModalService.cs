// Stand-in for Blazored.Modal: the modal service and the reference to one open modal.
using System;
using System.Threading.Tasks;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;

namespace Blazored.Modal
{
    internal class ModalService : IModalService
    {
        internal event Action<ModalReference> Opened;

        internal event Action<ModalReference> Closed;

        public IModalReference Show<TComponent>(string title, ModalOptions options) where TComponent : IComponent
        {
            return this.Show<TComponent>(title, new ModalParameters(), options);
        }

        public IModalReference Show<TComponent>(string title, ModalParameters parameters, ModalOptions options) where TComponent : IComponent
        {
            if (this.Opened == null)
            {
                throw new InvalidOperationException("No CascadingBlazoredModal is rendered to show the modal in.");
            }

            var reference = new ModalReference(this, typeof(TComponent), title, parameters ?? new ModalParameters(), options ?? new ModalOptions());
            this.Opened(reference);
            return reference;
        }

        internal void OnClosed(ModalReference reference)
        {
            this.Closed?.Invoke(reference);
        }
    }

    internal class ModalReference : IModalReference
    {
        private readonly ModalService service;
        private readonly TaskCompletionSource<ModalResult> result = new TaskCompletionSource<ModalResult>(TaskCreationOptions.RunContinuationsAsynchronously);

        internal ModalReference(ModalService service, Type componentType, string title, ModalParameters parameters, ModalOptions options)
        {
            this.service = service;
            this.ComponentType = componentType;
            this.Title = title;
            this.Parameters = parameters;
            this.Options = options;
        }

        internal Type ComponentType { get; }

        internal string Title { get; }

        internal ModalParameters Parameters { get; }

        internal ModalOptions Options { get; }

        public Task<ModalResult> Result => this.result.Task;

        public void Close()
        {
            this.Close(ModalResult.Cancel());
        }

        public void Close(ModalResult result)
        {
            // A second close does nothing.
            if (this.result.TrySetResult(result))
            {
                this.service.OnClosed(this);
            }
        }
    }
}
