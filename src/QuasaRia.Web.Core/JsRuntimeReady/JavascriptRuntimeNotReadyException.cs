namespace QuasaRia.Web.Core.JsRuntimeReady;

/// <summary>
/// Thrown when JavaScript interop is needed before the browser connection can carry it.
/// </summary>
public class JavascriptRuntimeNotReadyException : Exception
{
    public JavascriptRuntimeNotReadyException() : base("The JavaScript runtime is not ready yet.")
    {
    }
}
