namespace QuasaRia.Core.Reports
{
    /// <summary>
    /// Additional properties available about reports in the repository.
    /// </summary>
    public class ReportRepositoryProperties
    {
        #region Fields

        /// <summary>
        /// Repository property for the <see cref="Report.Summary"/> property.
        /// </summary>
        public const string Summary = "Report.Summary";

        /// <summary>
        /// Obsolete repository property for the <see cref="Report.Description"/> property.
        /// </summary>
        [System.Obsolete("Use Summary instead.")]
        public const string Description = "Report.Description";
        
        #endregion
    }
}
