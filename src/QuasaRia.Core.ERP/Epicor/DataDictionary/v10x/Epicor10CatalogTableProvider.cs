/*
 * Adjusts a catalog table's schema for the provider it was built with. Only tables in the "erp"
 * schema are considered. A service-layer provider leaves the table unchanged, and any other
 * non-database provider throws NotImplementedException. For a database provider, a query checks
 * whether a "dbo" view with the table's name exists in a catalog that also has an "erp" table of
 * that name. If it does, the table is switched to the "dbo" schema.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Entities;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Parameters;
using System;
using System.Linq;
using System.Threading;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.EpicorServiceLayer;

namespace QuasaRia.Core.ERP.Epicor.DataDictionary.v10x
{
  public class Epicor10CatalogTableProvider : EpicorCatalogTableProvider
  {
    private IDataProvider dataProvider;
    private DatabaseDataProvider databaseDataProvider;

    public Epicor10CatalogTableProvider(IDataProvider dataProvider)
    {
      Contract.RequiresNotNull(dataProvider, "dataProvider");
      this.dataProvider = dataProvider;
      this.databaseDataProvider = dataProvider as DatabaseDataProvider;
    }

    public override void AdjustTable(Table table)
    {
      Contract.RequiresNotNull(table, "table");

      if (this.dataProvider != null)
      {
        // The comparison ignores case, so "ERP" matches too.
        if (string.Equals(table.Schema, "erp", StringComparison.OrdinalIgnoreCase))
        {
          string sql = null;

          switch (this.dataProvider)
          {
            case EpicorServiceLayerDataProvider _:
              // We cant read from the target service, so just bail out
              return;
            case DatabaseDataProvider _:
              // Returns a row only when a dbo view named @p0 exists and the same catalog has an
              // erp-schema table with that same name.
              sql = @"select 1 as [Exists] from INFORMATION_SCHEMA.TABLES t1 
                            inner join INFORMATION_SCHEMA.TABLES t2 on t1.TABLE_NAME = t2.TABLE_NAME and t1.TABLE_CATALOG = t2.TABLE_CATALOG and t2.TABLE_SCHEMA = 'erp'
                            where t1.TABLE_NAME = @p0 and t1.TABLE_SCHEMA = 'dbo' and t1.TABLE_TYPE = 'VIEW'";
              break;
            default:
              throw new NotImplementedException("Unknown data provider: " + this.dataProvider.GetType().FullName);
          }

          var queryParameters = new QueryParameterCollection(this.dataProvider.DataSource);
          // The only parameter, which carries the table name for the query's comparison.
          queryParameters.AddParameter(new Variant(table.TableName), typeof(string));

          // If ExecuteQuery returns null, the ?. makes the comparison false and the schema stays
          // as it is.
          if (this.dataProvider.ExecuteQuery(sql,
            queryParameters,
            CancellationToken.None)?.Rows.Count > 0)
          {
            // Use the ERP layer instead of the BAQ layer, which is more performant.
            table.Schema = "dbo";
          }
        }
      }
    }
  }
}
