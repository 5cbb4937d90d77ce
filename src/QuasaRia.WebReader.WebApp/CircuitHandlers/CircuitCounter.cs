/*
 * Keeps one shared count of open circuits, changed with Interlocked so that concurrent circuit
 * events don't lose updates.
 */
namespace QuasaRia.WebReader.WebApp.CircuitHandlers;

using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage]
public class CircuitCounter
{
    private volatile int counter;
    public void Increment() => Interlocked.Increment(ref counter);
    public void Decrement() => Interlocked.Decrement(ref counter);
    
    public int Counter => counter;
}
