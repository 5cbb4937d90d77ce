/*
 * Adjusts catalog tables for SAP Business One by setting each table's schema to the SAP HANA
 * database name. The constructor keeps the connection only when the provider's data source is a
 * SapHanaDatabaseConnection. For any other data source the field stays null and AdjustTable leaves
 * tables unchanged.
 */
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Entities;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SapHana;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Reflection;

namespace QuasaRia.Core.ERP.SAPBusinessOne.DataDictionary
{
    public class SapBusinessOneCatalogTableProvider : ICatalogTableProvider
    {
        protected SapHanaDatabaseConnection sapHanaDatabaseConnection;

        public SapBusinessOneCatalogTableProvider(IDataProvider dataProvider)
        {
            Contract.RequiresNotNull(dataProvider, nameof(dataProvider));
            sapHanaDatabaseConnection = dataProvider.DataSource as SapHanaDatabaseConnection;
        }

        public virtual void AdjustTable(Table table)
        {
            if (sapHanaDatabaseConnection != null)
            {
                table.Schema = sapHanaDatabaseConnection.DatabaseName;
            }
        }
    }
}
