namespace QuasaRia.Web.Core.DependencyInjection;

/// <summary>
/// Scoped per Blazor circuit: its id (set by the circuit handler) and whether it has closed.
/// </summary>
public class CircuitInfoProvider
{
    private readonly CancellationTokenSource circuitClosedTokenSource = new CancellationTokenSource();

    public string CircuitId { get; set; }

    public bool CircuitIsClosed => circuitClosedTokenSource.IsCancellationRequested;

    /// <summary>
    /// Cancelled when the circuit closes.
    /// </summary>
    public CancellationToken CircuitClosedCancellationToken => circuitClosedTokenSource.Token;

    public void OnCircuitClosed()
    {
        circuitClosedTokenSource.Cancel();
    }
}
