using System.Threading;

namespace QuasaRia.Core.Threading
{
    /// <summary>
    /// Wraps a CancellationTokenSource. The token handed to workers and IsCancellationRequested
    /// both observe the same source that Cancel triggers.
    /// </summary>
    public class ThreadCancellationToken
    {
        private readonly CancellationTokenSource cancellationTokenSource;

        public CancellationToken CancellationToken
        {
            get { return cancellationTokenSource.Token; }
        }

        public ThreadCancellationToken()
        {
            cancellationTokenSource = new CancellationTokenSource();
        }

        public bool IsCancellationRequested
        {
            get { return cancellationTokenSource.Token.IsCancellationRequested; }
        }

        public void Cancel()
        {
            // Calling this again after cancellation is harmless; the token stays cancelled.
            cancellationTokenSource.Cancel();
        }
    }
}
