/*
 * Places each table passed to AdjustTable into the schema named by PlanningSchemaName, so callers
 * must set that property before adjusting tables.
 */
using QuasaRia.Core.Catalog.SerializedObjects;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Entities;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Relationships;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions;
using QuasaRia.Core.Catalog.SerializedObjects.Measures;
using QuasaRia.Core.Data;

namespace QuasaRia.Core.Catalog
{
  class PlanningCatalogTableProvider : ICatalogTableProvider
  {
    internal string PlanningSchemaName { get; set; }

    public void AdjustTable(Table table)
    {
      // Overwrites any existing schema; if PlanningSchemaName was never set, the table's schema
      // becomes null.
      table.Schema = PlanningSchemaName;
    }
  }
}
