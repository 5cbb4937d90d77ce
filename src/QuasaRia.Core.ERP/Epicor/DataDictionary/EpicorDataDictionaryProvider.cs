/*
 * Looks up column metadata in the Epicor data dictionary tables ZDataField and ZDataTable, under a
 * schema that defaults to "ice". Field builds a query for one table and column and runs it through
 * ExecuteSimpleQuery. It then maps the first result row to a Field that carries the caller's
 * caption. ExecuteSimpleQuery picks its path from the runtime type of the provider given to the
 * constructor. A database provider runs the SQL as it is, an Epicor service layer provider also
 * gets the schema and table name, and any other provider type throws NotImplementedException.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.EpicorServiceLayer;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Schema.DataDictionary;
using System;
using System.Data;

namespace QuasaRia.Core.ERP.Epicor.DataDictionary
{
    public class EpicorDataDictionaryProvider : IDataDictionaryProvider
    {
        IDataProvider dataProvider;
        DatabaseDataProvider databaseDataProvider;

        /// <summary>
        /// Virtual so a subclass can point the dictionary queries at another schema; the value goes
        /// into the SQL text unquoted.
        /// </summary>
        protected virtual string Schema => "ice";

        public EpicorDataDictionaryProvider(IDataProvider dataProvider)
        {
            Contract.RequiresNotNull(dataProvider, nameof(dataProvider));

            this.dataProvider = dataProvider;
            this.databaseDataProvider = dataProvider as DatabaseDataProvider; // This might be null, in which case we will use the Epicor Service Layer.
        }

        public Field Field(string tableName, string columnName, string caption)
        {
            Field field = null;

            // Single quotes in each name are doubled so the name stays inside its SQL string
            // literal, e.g. Cust'X becomes Cust''X. A null name concatenates as nothing, which
            // gives an empty literal.
            string sql = @"Select f.DataTableID, f.DBFieldName, f.DataType, f.[Description] , t.[Description] as TableDesc
                            from " + Schema + @".ZDataField f
                            left join " + Schema + @".ZDataTable t on f.DataTableID = t.DataTableID
                            where f.DataTableId = '" + tableName?.Replace("'", "''") + "' and f.DBFieldName = '" + columnName?.Replace("'", "''") + "'";

            var table = ExecuteSimpleQuery(sql, Schema, "ZDataField");

            // A null table or zero rows leaves field null for the caller; when several rows match,
            // only the first is used.
            if (table?.Rows.Count > 0)
            {
                var row = table.Rows[0];

                field = new Field
                {
                    Caption = caption,
                    TableName = row.Field<string>("DataTableID"),
                    ColumnName = row.Field<string>("DBFieldName"),
                    DataType = row.Field<string>("DataType"),
                    ColumnDescription = row.Field<string>("Description"),
                    TableDescription = row.Field<string>("TableDesc"),
                };
            }

            return field;
        }

        protected DataTable ExecuteSimpleQuery(string sql, string schemaName, string tableName)
        {
            System.Data.DataTable table;

            switch (dataProvider)
            {
                case DatabaseDataProvider dbDataProvider:
                    QueryParameterCollection collection = new QueryParameterCollection(dbDataProvider.DataSource);


                    table = dbDataProvider.ExecuteQuery(sql, collection, System.Threading.CancellationToken.None);
                    break;
                case EpicorServiceLayerDataProvider epicorDataProvider:
                    QueryParameterCollection collection2 = new QueryParameterCollection(dataProvider.DataSource);

                    // Unlike the database path, the service layer path also needs the schema and
                    // source table, passed as a Table entity.
                    table = epicorDataProvider.ExecuteQuery(sql, collection2, System.Threading.CancellationToken.None, new Data.Entities.Table(schemaName, tableName));
                    break;
                default:
                    throw new NotImplementedException("Unknown data provider: " + dataProvider.GetType().FullName);
            }

            return table;
        }
    }
}
