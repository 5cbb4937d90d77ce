/*
 * Signals that a report would exceed its column limit. It is raised at warning severity with log
 * writing turned off. Counts in the message use the current culture's thousands separators, so in
 * English 12345 and 10000 read "12,345" and "10,000".
 */
using QuasaRia.Core.Exceptions;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Core.Reports.Olap.Axes
{
    public class TooManyColumnsException : QuasaRiaException
    {
        private const LogLevel SeverityLevel = LogLevel.Warning;
        private const bool ShouldWriteLogMessage = false;

        public TooManyColumnsException(int columnsGenerated, int maxColumnCount) : base(GetErrorMessage(columnsGenerated,maxColumnCount))
        {
            ExceptionSeverityLevel = SeverityLevel;
            WriteLogMessage = ShouldWriteLogMessage;
        }
        public static string GetErrorMessage(int columnsGenerated, int maxColumnCount) {
            return $"The number of columns this report will generate ({columnsGenerated:n0}) exceeds the maximum of {maxColumnCount:n0}. Please refine selections or remove dimensions to reduce the column count.";
        }
        /// <summary>
        /// Use this variant when only the maximum is known; it leaves the generated count out of
        /// the text.
        /// </summary>
        public static string GetErrorMessage(int maxColumnCount) {
            return $"The number of columns this report will generate exceeds the maximum of {maxColumnCount:n0}. Please refine selections or remove dimensions to reduce the column count.";
        }
    }
}
