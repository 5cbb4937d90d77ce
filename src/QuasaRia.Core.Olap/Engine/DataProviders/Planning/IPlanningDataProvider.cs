/*
 * Declares a planning data provider that exposes its planning catalog provider and takes a schema
 * provider after creation.
 */
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Schema;

namespace QuasaRia.Core.Engine.DataProviders.Planning
{
    public interface IPlanningDataProvider : IDataProvider
    {
        PlanningCatalogProvider PlanningCatalogProvider { get; }

        void SetSchemaProvider(ISchemaProvider planningSchemaProvider);
    }
}
