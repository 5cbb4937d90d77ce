/*
 * An engine bound to a schema that runs queries asynchronously over a data provider collection
 * while reporting progress, and builds debug SQL grouped by string key for a report spec.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Olap.Reports.Progress;

namespace QuasaRia.Core.Reports.Olap
{
    public interface IOlapEngine
    {
        ISchemaProvider Schema { get; }
        Task ExecuteQueryAsync(IDataProviderCollection dataProviderCollection, OlapQueryProgress olapQueryProgress);

        Dictionary<string, IEnumerable<GeneratedQueryForDebug>> GenerateDebugSql(OlapReportSpec spec, IDataProviderCollection dataProviderCollection);
    }
}
