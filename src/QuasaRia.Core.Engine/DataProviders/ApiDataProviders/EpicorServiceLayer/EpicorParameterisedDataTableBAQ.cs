/*
 * Runs a parameterised query through the base class and turns the JSON text it returns into a
 * DataTable. The columns come from the base class builder's column lookup.
 */
namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.EpicorServiceLayer
{
    using System.Collections.Generic;
    using System.Data;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json.Serialization;

    using QuasaRia.Core.Data;
    using QuasaRia.Core.Data.Columns;
    using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Epicor;
    using QuasaRia.Core.Data.Entities;
    using QuasaRia.Core.Data.Parameters;
    using QuasaRia.Core.Olap.Elements.Members.Connections;

    public class EpicorParameterisedDataTableBAQ : EpicorParameterisedBAQ
    {
        private EpicorServiceLayerQueryResultParser apiQueryResultParser = new EpicorServiceLayerQueryResultParser();

        public EpicorParameterisedDataTableBAQ(EpicorServiceLayerDataSource eslds, string paramQuery, Entity columnDataTypeLookupEntity)
            : base(eslds, paramQuery, columnDataTypeLookupEntity) { }

        public DataTable RunQueryToDataTable(QueryParameterCollection parameters)
        {
            // The raw result text is parsed against the builder's ColumnLookup. Only the parsed
            // Table is returned, and any other part of the parse result is dropped.
            string result = base.RunQuery(parameters);
            List<Column> ColumnLookup = this.builder.ColumnLookup;
            return apiQueryResultParser.ParseResult(ColumnLookup, result).Table;
        }
    }
}
