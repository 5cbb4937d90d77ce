/*
 * Contract for something that asynchronously produces an OLAP query result.
 */
using QuasaRia.Core.Reports.Olap.Results;
using System.Threading.Tasks;

namespace QuasaRia.Core.ReportRunner.Services
{
    public interface ISuperOlapReportSpecProcessor
    {
        Task<OlapQueryResult> ProcessAsync();
    }
}
