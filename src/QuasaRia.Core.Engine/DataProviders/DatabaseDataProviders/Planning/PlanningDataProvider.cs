/*
 * Supplies planning reports with a database-backed data provider, built over either a direct
 * database connection or an API-backed one. Catalog and schema access go through casts to the
 * planning-specific provider types. IsActive and CreateQueryGenerator both read the schema field,
 * which SetSchemaProvider replaces with a planning schema provider. DataTypeSpecification turns a
 * column into a column type definition, preferring the planning catalog's mapping and otherwise
 * using the connection's own type rules.
 */
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Catalog.SerializedObjects.Measures;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources.ApiDatabaseConnections;
using QuasaRia.Core.Data.Connections.DataSources.DatabaseConnections.Planning;
using QuasaRia.Core.Data.Connections.DatabaseConnections;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.Planning;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration;
using QuasaRia.Core.Engine.Schema;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Elements.Members.Connections;
using QuasaRia.Core.Olap.Exceptions;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Reports.Olap;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.Planning
{
    public class PlanningDataProvider : DatabaseDataProvider, IPlanningDataProvider, IDataProvider
    {
        public PlanningDataProvider(ConnectionMember connectionMember, string connectionName, DatabaseConnection databaseDataSource, ICatalogProvider catalogProvider)
            : base(connectionMember, connectionName, databaseDataSource, catalogProvider)
        {
        }

        public PlanningDataProvider(ConnectionMember connectionMember, string connectionName, ApiDatabaseConnection apiDatabaseConnection, ICatalogProvider catalogProvider)
            : base(connectionMember, connectionName, apiDatabaseConnection, catalogProvider)
        {
        }

        /// <summary>
        /// The cast throws InvalidCastException when the catalog provider given to the constructor
        /// is not a PlanningCatalogProvider.
        /// </summary>
        public PlanningCatalogProvider PlanningCatalogProvider => (PlanningCatalogProvider)CatalogProvider;

        public override bool IsActive(OlapReportSpec reportSpec)
        {
            return PlanningHelper.IsPlanningDataProviderActive(reportSpec, (PlanningSchemaProvider)schema);
        }

        public string DataTypeSpecification(Column column)
        {
            if (column.VariantType == VariantType.String)
            {
                // A string column whose MaxLength is 0 or above the planning maximum is given the
                // maximum, so a length of 0 ends up declared at
                // PlanningDatabaseSchema.MaximumStringColumnLength.
                if (column.MaxLength == 0 || column.MaxLength > PlanningDatabaseSchema.MaximumStringColumnLength)
                {
                    // The change is made on a clone, so the caller's column keeps its original
                    // MaxLength.
                    column = (Column) column.Clone();
                    column.MaxLength = PlanningDatabaseSchema.MaximumStringColumnLength;
                }
            }

            // A null result from the catalog mapping means no planning-specific type exists, and
            // the data source's generic specification is used instead.
            return PlanningCatalogProvider.MappedPlanningDataTypeSpecification(column) ??
                   DatabaseConnection.DataSourceProperties.DataTypeSpecification(column);
        }

        public void SetSchemaProvider(ISchemaProvider planningSchemaProvider)
        {
            // Any schema provider that is not a PlanningSchemaProvider makes this cast throw, and
            // the field is left unchanged.
            schema = (PlanningSchemaProvider) planningSchemaProvider;
        }

        protected override QueryGenerator CreateQueryGenerator(OlapReportSpec reportSpec)
        {
            return new PlanningQueryGenerator(reportSpec, schema, DataSource);
        }
    }
}
