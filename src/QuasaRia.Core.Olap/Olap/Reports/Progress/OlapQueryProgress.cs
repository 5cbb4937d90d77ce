using System.Threading;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Reports.ReportProgress;

namespace QuasaRia.Core.Olap.Reports.Progress
{
    /// <summary>
    /// Represents the progress of the <see cref="OlapQueryResult">report</see> generation. <see cref="CancellationToken"/> is used to cancel
    /// an ongoing report calculation.
    /// </summary>
    public class OlapQueryProgress
    {
        /// <summary>
        ///     Gets the total number of rows obtained in the ongoing report generation process.
        /// </summary>
        public int TotalNumberRowsFetched { get; private set; }
        /// <summary>
        ///     Gets the interface to notify the caller about progress and any errors or messages in
        ///     the report calculation process.
        /// </summary>
        public INotifyProgress NotifyProgress { get; }
        /// <summary>
        ///     Gets the cancellation token to use to abort the report calculation process.
        /// </summary>
        public CancellationToken CancellationToken { get; }
        /// <summary>
        ///     Gets the <see cref="OlapQueryResult"/> object this progress is being used for.
        /// </summary>
        public OlapQueryResult OlapQueryResult { get; }

        /// <summary>
        ///     Initializes a new instance of the <see cref="OlapQueryProgress"/> class.
        /// </summary>
        /// <param name="olapQueryResult">
        ///     The <see cref="OlapQueryResult"/> that the query refers to.
        /// </param>
        /// <exception cref="InvalidParameterException">
        ///     Raised if <paramref name="olapQueryResult"/> or <paramref name="notifyProgress"/> is null.
        /// </exception>
        public OlapQueryProgress(
            OlapQueryResult olapQueryResult,
            CancellationToken cancellationToken,
            INotifyProgress notifyProgress)
        {
            // Both checks run before any property is set, so a rejected call never leaves a
            // half-built progress object.
            Contract.RequiresNotNull(olapQueryResult, nameof(olapQueryResult));
            Contract.RequiresNotNull(notifyProgress, nameof(notifyProgress));
            NotifyProgress = notifyProgress;
            OlapQueryResult = olapQueryResult;
            // The token is a struct and is stored as given; a default token can never be
            // cancelled, so the report then runs to the end.
            CancellationToken = cancellationToken;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="OlapQueryProgress"/> class.
        /// </summary>
        /// <param name="olapQueryResult">
        ///     The <see cref="OlapQueryResult"/> that the query refers to.
        /// </param>
        /// <exception cref="InvalidParameterException">
        ///     Raised if <paramref name="olapQueryResult"/> is null.
        /// </exception>
        public OlapQueryProgress(
            OlapQueryResult olapQueryResult,
            CancellationToken cancellationToken)
            : this(olapQueryResult, cancellationToken, new NullNotifyProgress())
        {
            // nothing to do.
        }

        /// <summary>
        ///     Adds to the total number of rows obtained, until now, in the ongoing report calculation process.
        /// </summary>
        /// <param name="rowCount">The number of rows to add to the total.</param>
        public void AddToTotalNumberRowsObtained(int rowCount)
        {
            // No check is made on the count: a negative value lowers the total, and the sum is
            // unchecked, so it wraps past int.MaxValue instead of throwing.
            this.TotalNumberRowsFetched += rowCount;
        }
    }
}
