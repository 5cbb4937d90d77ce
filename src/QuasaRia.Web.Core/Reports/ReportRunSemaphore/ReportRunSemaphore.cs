using QuasaRia.Core.Contracts;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Web.Core.Reports.ReportRunSemaphore;

/// <summary>
///     Controls how many times each user can run reports in parallel. Limiting how many times a user can run reports at
///     the same time helps prevent users from impacting the performance of the tenant's report runner.
/// </summary>
public class ReportRunSemaphore : IDisposable
{
    /// <summary>
    /// The value is read once, in the constructor, so changing this setting takes effect only for a
    /// new instance.
    /// </summary>
    private const string ConfigurationKey = "ConcurrentUserReportRuns";

    private readonly int maxConcurrentUserReportRuns;

    /// <summary>
    ///     Whether UserSemaphore is enabled or not.
    /// </summary>
    public bool UserSemaphoreEnabled => maxConcurrentUserReportRuns > 0;

    /// <summary>
    ///     Stores per user semaphores for controlling how many concurrent report runs the user is allowed.
    /// </summary>
    private readonly Dictionary<Guid, SemaphoreSlim> userSemaphoreDict = new();

    public ReportRunSemaphore(IConfiguration configuration, ILogger<ReportRunSemaphore> logger)
    {
        // Zero, or a missing key, turns the per-user limit off; a negative value throws below.
        maxConcurrentUserReportRuns = GetMaxConcurrentUserReportRuns(configuration);

        if (UserSemaphoreEnabled)
        {
            logger.LogInformation($"Maximum concurrent user report runs: {maxConcurrentUserReportRuns}");
        }
        else
        {
            logger.LogInformation("Maximum concurrent user report runs: unlimited");
        }
    }

    /// <summary>
    ///     Gets the semaphore for the user.
    /// </summary>
    public SemaphoreSlim GetUserSemaphore(Guid userId)
    {
        // Callers must check UserSemaphoreEnabled first, because a zero-count semaphore would
        // block every wait forever.
        Contract.Requires<InvalidOperationException>(UserSemaphoreEnabled, "User Semaphore is not enabled.");

        // The lock makes concurrent first calls for the same user share one semaphore instead of
        // each creating its own.
        lock (userSemaphoreDict)
        {
            if (!userSemaphoreDict.TryGetValue(userId, out SemaphoreSlim? semaphore))
            {
                // Each user starts with the full quota, e.g. a setting of 3 gives three runs at
                // once and makes the fourth wait.
                semaphore = new SemaphoreSlim(maxConcurrentUserReportRuns);
                userSemaphoreDict[userId] = semaphore;
            }

            return semaphore;
        }
    }

    /// <summary>
    ///     Releases all user semaphore slots. This is used so that if a user has already obtained slots, the OlapReport can be
    ///     updated by another call from the code.
    /// </summary>
    public void ReleaseAll(Guid userId)
    {
        // This releases only the slots currently held, so the count never rises above the initial
        // quota. SemaphoreSlim is created without a maximum, so nothing else would stop that.
        if (UserSemaphoreEnabled)
        {
            lock (userSemaphoreDict)
            {
                if (userSemaphoreDict.TryGetValue(userId, out SemaphoreSlim? semaphore))
                {
                    var held = maxConcurrentUserReportRuns - semaphore.CurrentCount;
                    if (held > 0)
                    {
                        semaphore.Release(held);
                    }
                }
            }
        }
    }

    /// <summary>
    ///     Releases a user semaphore count.
    /// </summary>
    private void Release(Guid userId, int count)
    {
        // A user with no semaphore yet is skipped, so releasing before any wait does nothing.
        if (UserSemaphoreEnabled)
        {
            lock (userSemaphoreDict)
            {
                if (userSemaphoreDict.TryGetValue(userId, out SemaphoreSlim? semaphore))
                {
                    semaphore.Release(count);
                }
            }
        }
    }

    /// <summary>
    ///     Gets the max concurrent user report runs. If you get an exception when calling this, it may be because the
    ///     ConcurrentUserReportRuns key in the configuration is invalid.
    /// </summary>
    private static int GetMaxConcurrentUserReportRuns(IConfiguration configuration)
    {
        // GetValue throws if the value cannot be converted to int.
        var maxConcurrentUserReportRuns = configuration.GetValue<int>(ConfigurationKey);

        if (maxConcurrentUserReportRuns < 0)
        {
            throw new ArgumentOutOfRangeException("The configuration setting 'ConcurrentUserReportRuns' is invalid.");
        }

        return maxConcurrentUserReportRuns;
    }

    public void Dispose()
    {
        // Semaphores are never removed from the dictionary, so they are disposed only here.
        lock (userSemaphoreDict)
        {
            foreach (SemaphoreSlim x in userSemaphoreDict.Values)
            {
                x.Dispose();
            }
        }
    }

    /// <summary>
    /// Gives back the single slot taken by one successful wait.
    /// </summary>
    public void Release(Guid userId)
    {
        Release(userId, 1);
    }
}
