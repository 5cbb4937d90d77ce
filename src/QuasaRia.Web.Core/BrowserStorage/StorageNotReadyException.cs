/*
 * Exception for browser storage used before the JS runtime is ready; the parameterless and
 * inner-exception constructors supply a default message advising use in OnAfterRender.
 */
namespace QuasaRia.Web.Core.BrowserStorage;

public class StorageNotReadyException: Exception
{
    private const string DefaultErrorMessage = "IJSRuntime is not ready or unavailable. Safely use in OnAfterRender or in OnInitialized whilst ensuring StorageIsReady.";

    public StorageNotReadyException() : base(DefaultErrorMessage)
    {
        
    }

    public StorageNotReadyException(string? errorMessage) : base(errorMessage)
    {
        
    }

    public StorageNotReadyException(Exception e): base(DefaultErrorMessage, e)
    {
        
    }
}
