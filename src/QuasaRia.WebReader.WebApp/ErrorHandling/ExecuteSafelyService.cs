/*
 * Runs an async delegate and hands any exception other than NavigationException to the shared
 * ErrorHandler, instead of letting it propagate to the caller.
 */
using QuasaRia.WebReader.Components.ErrorHandling;
using Microsoft.AspNetCore.Components;

namespace QuasaRia.WebReader.WebApp.ErrorHandling
{
    public class ExecuteSafelyService
    {
        private readonly ErrorHandler errorHandler;

        public ExecuteSafelyService(ErrorHandler errorHandler)
        {
            this.errorHandler = errorHandler;
        }

        public async Task InvokeAsync(Func<Task> func)
        {
            try
            {
                await func();
            }
            catch (NavigationException)
            {
                // NavigateTo can signal a redirect by throwing NavigationException, so it is
                // rethrown for the framework to complete the navigation.
                throw;
            }
            catch (Exception e)
            {
                errorHandler.OnError(e, true);
            }
        }
    }
}
