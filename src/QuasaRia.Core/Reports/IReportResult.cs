namespace QuasaRia.Core.Reports
{
    /// <summary>
    /// The result of a report run.
    /// </summary>
    public interface IReportResult
    {
        /// <summary>
        /// True if the run was cancelled before it finished.
        /// </summary>
        bool ReportCancelled { get; set; }

        /// <summary>
        /// Rebuilds the parts of the result that are not persisted, after loading.
        /// </summary>
        void ResetNonPersistables();
    }
}
