/*
 * Declares asynchronous writes to a planning data source. One call runs merge procedures generated
 * from entity and data table pairs. The other inserts one header pair and a set of fact pairs.
 */
using System;
using System.Collections.Generic;
using System.Data;

using System.Threading.Tasks;

using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Olap.Elements.Dimensions.Planning;

namespace QuasaRia.Core.Olap.Planning
{
    public interface IPlanningDatabaseProvider
    {
        Task GenerateAndRunMergeProcedureQueriesAsync(DataSource dataSource, IEnumerable<Tuple<Entity, DataTable>> mergeProcedureItems);
        Task InsertPlanningHeaderAndFactRecordsAsync(DataSource dataSource, Tuple<Entity, DataTable> headerTableInsertItem, IEnumerable<Tuple<Entity, DataTable>> factTableInsertItems);
    }
}
