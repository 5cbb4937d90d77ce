/*
 * Signals that a scoped service was requested while no scoped provider is set for the current
 * async flow; ScopedIocContainer throws it only when the service is required.
 */
using System;
using QuasaRia.Core.Extensions;

namespace QuasaRia.Core.IoC
{
    public class ScopeMissingException : IocException
    {
        public ScopeMissingException() : base(message)
        {
        }

        /// <summary>
        /// Passed to the base constructor, so every instance carries the same guidance.
        /// </summary>
        private const string message =
            "A scoped IServiceProvider was not found on the current synchronization context. A likely scenaro is that the code accessed the static IocContainer from a Blazor event (e.g., a button click). " +
            "If this is invoked from Blazor Server: Ensure the Razor Component inherits from QuasaRiaServicesComponentBase. Alternatively, call InjectScopedServiceProviderFromCurrentContext first or use IocContainerProvider rather than accessing IocContainer directly when using scopes (e.g. WebReader).";
    }
}
