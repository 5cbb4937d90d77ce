using QuasaRia.Core.Contracts;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace QuasaRia.Core.Statistics
{
    /// <summary>
    /// Provides a <see cref="Stopwatch"/> that adds the results to the list of statistics once complete.
    /// </summary>
    public class StatisticStopwatch : IDisposable
    {
        /// <summary>
        /// <see langword="true"/> if this instance has already been disposed; otherwise <see langword="false"/>.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Stopwatch for the statistic.
        /// </summary>
        private Stopwatch stopwatch;

        /// <summary>
        /// Statistic stage name.
        /// </summary>
        private string stage;

        /// <summary>
        /// Where the results should be stored for output.
        /// </summary>
        private List<IResultStatistic> statistics;

        /// <summary>
        /// Initializes a new instance of the <see cref="StatisticStopwatch"/> class.
        /// </summary>
        /// <param name="stage">The stage.</param>
        /// <param name="statistics">The statistics.</param>
        public StatisticStopwatch(string stage, List<IResultStatistic> statistics)
        {
            Contract.RequiresNotNullOrEmpty(stage, nameof(stage));
            Contract.RequiresNotNull(statistics, nameof(statistics));

            this.stage = stage;
            this.statistics = statistics;
            this.stopwatch = new Stopwatch();

            // Timing starts at construction and the measured span runs to Dispose, so wrap the
            // work in a using block.
            this.stopwatch.Start();
        }

        public void Dispose()
        {
            // check to see if Dispose has already been called
            if (disposed)
                return;

            // Stopped before Elapsed is read so the recorded value is final.
            this.stopwatch.Stop();

            var statistic = new Statistic()
            {
                Stage = this.stage,
                Elapsed = this.stopwatch.Elapsed
            };

            // Adds to the caller's list. List<T> is not synchronized, so stopwatches sharing one
            // list across threads need outside locking.
            this.statistics.Add(statistic);

            // Set last. With the early return above, a second Dispose adds nothing.
            disposed = true;
        }
    }
}
