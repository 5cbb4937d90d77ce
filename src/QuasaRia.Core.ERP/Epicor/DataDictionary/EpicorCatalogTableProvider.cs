/*
 * Abstract base for Epicor catalog table providers; each subclass decides how AdjustTable changes
 * a catalog Table.
 */
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Entities;

namespace QuasaRia.Core.ERP.Epicor.DataDictionary
{
    public abstract class EpicorCatalogTableProvider : ICatalogTableProvider
    {
        public abstract void AdjustTable(Table table);
    }
}
