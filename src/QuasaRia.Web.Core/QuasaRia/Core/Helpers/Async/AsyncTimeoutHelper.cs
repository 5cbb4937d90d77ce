namespace QuasaRia.Core.Helpers.Async;

public static class AsyncTimeoutHelper
{
    /// <summary>
    /// Waits for the task, throwing <see cref="TimeoutException"/> when it has not finished within
    /// the timeout (the task itself is left running).
    /// </summary>
    public static async Task TimeoutAfter(Task task, TimeSpan timeout)
    {
        using var timeoutCancellation = new CancellationTokenSource();
        var completed = await Task.WhenAny(task, Task.Delay(timeout, timeoutCancellation.Token));
        if (completed != task)
        {
            throw new TimeoutException($"The operation did not complete within {timeout}.");
        }

        timeoutCancellation.Cancel();
        await task;
    }
}
