/*
 * Checks a query result's cell count against the CellCountLimit configuration value. When the
 * limit is exceeded, it empties the result, marks it cancelled and throws CellCountLimitException
 * with the limit in its message. A missing or zero setting turns the check off, and so does a
 * null, empty or already cancelled result.
 */
using QuasaRia.Core.Reports.Olap.Results;
using Microsoft.Extensions.Configuration;

namespace QuasaRia.Web.Core.CellCountLimit;

public class CellCountLimitService
{
    private const string ConfigurationKey = "CellCountLimit";
    private readonly IConfiguration configuration;
    
    public CellCountLimitService(IConfiguration configuration)
    {
        this.configuration = configuration;
    }

    public void CheckCellCountLimit(OlapQueryResult olapQueryResult)
    {
        if (IsReportResultOverCellCountLimit(olapQueryResult))
        {
            olapQueryResult.Clear();
            olapQueryResult.ReportCancelled = true;
            throw new CellCountLimitException(string.Format(CellCountLimitException.ErrorMessageTemplate,
                GetCellCountLimit()));
        }
    }

    private bool IsReportResultOverCellCountLimit(OlapQueryResult olapQueryResult)
    {
        if (olapQueryResult == null)
        {
            return false;
        }

        if (!olapQueryResult.HasResult)
        {
            return false;
        }

        if (olapQueryResult.ReportCancelled)
        {
            return false;
        }

        var cellCountLimit = GetCellCountLimit();
        if (cellCountLimit == 0)
        {
            return false;
        }

        // Cells are rows times columns: 2,000 rows by 30 columns gives 60,000, which is over a
        // limit of 50,000.
        return olapQueryResult.SizeOfResult * olapQueryResult.ColumnHeaders.Count > cellCountLimit;
    }

    private int GetCellCountLimit()
    {
        return configuration.GetValue<int?>(ConfigurationKey) ?? 0;
    }
}
