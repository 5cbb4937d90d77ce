using System.Collections.Concurrent;
using QuasaRia.Core.Gateway.Models;

namespace QuasaRia.Core.Gateway.Helpers;

/// <summary>
/// Holds the state of each gateway processing job by job id (the working database name), so a job
/// started by one request can be read by later ones.
/// </summary>
public class ProcessingStateManager
{
    private readonly ConcurrentDictionary<string, ProcessingStateData> jobStates = new();

    /// <summary>
    /// Starts the job's state afresh as Processing, replacing any earlier state of the same job.
    /// </summary>
    public ProcessingStateData SetInitialState(string jobId)
    {
        var stateData = new ProcessingStateData();
        stateData.Update(ProcessingState.Processing, "Starting...");
        jobStates[jobId] = stateData;
        return stateData;
    }

    /// <summary>
    /// The job's current state; null for a job that was never started.
    /// </summary>
    public ProcessingStateData ReadState(string jobId)
    {
        return jobStates.TryGetValue(jobId, out var stateData) ? stateData : null;
    }
}
