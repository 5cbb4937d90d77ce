/*
 * Holds an entity together with a catalog table name string; both are set once in the constructor
 * and are read-only afterwards.
 */
using QuasaRia.Core.Data.Entities;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs.Dimensions
{
    internal class TableAndCatalogTableName
    {
        public string CatalogTableName { get; private set; }

        public Entity Table { get; private set; }

        public TableAndCatalogTableName(string catalogTableName, Entity table)
        {
            this.CatalogTableName = catalogTableName;
            this.Table = table;
        }
    }
}
