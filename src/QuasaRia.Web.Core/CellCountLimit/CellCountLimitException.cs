/*
 * Exception for a report run stopped by the grid-cell limit; it is flagged to be written to the
 * log, at Warning severity.
 */
using QuasaRia.Core.Exceptions;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Web.Core.CellCountLimit;

public class CellCountLimitException: QuasaRiaException
{
    /// <summary>
    /// {0:n0} shows the limit with digit grouping and no decimals, e.g. 50,000.
    /// </summary>
    public const string ErrorMessageTemplate = "The report run was cancelled because the size of the report was too large. There is a limit of {0:n0} grid cells that can be displayed. Please reduce the number of columns or specify more member selections in the filters.";
    public CellCountLimitException(string message) : base(message)
    {
        ExceptionSeverityLevel = LogLevel.Warning;
        WriteLogMessage = true;
    }
}
