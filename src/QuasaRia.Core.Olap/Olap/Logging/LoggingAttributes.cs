namespace QuasaRia.Core.Olap.Logging
{
    /// <summary>
    /// Attribute names of the log measures; LoggingReport looks each one up as
    /// "Measures.QuasaRiaLog." plus the name, so a value here must match the catalog attribute
    /// exactly.
    /// </summary>
    public class LoggingAttributes
    {
        public const string Id = "Id";
        public const string Level = "Level";
        public const string Date = "Date";
        public const string User = "User";
        public const string MachineName = "MachineName";
        public const string Application = "Application";
        public const string BuildNumber = "BuildNumber";
        public const string ReportId = "ReportId";
        public const string Thread = "Thread";
        public const string Logger = "Logger";
        public const string Message = "Message";
        public const string ReportName = "ReportName";
        public const string ReportFolder = "ReportFolder";
        public const string Exception = "Exception";
    }
}
