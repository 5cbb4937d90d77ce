/*
 * Single-method contract that receives a serialized catalog Table to adjust.
 */
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Entities;

namespace QuasaRia.Core.Catalog
{
   public interface ICatalogTableProvider
   {
      void AdjustTable( Table table );
   }
}
