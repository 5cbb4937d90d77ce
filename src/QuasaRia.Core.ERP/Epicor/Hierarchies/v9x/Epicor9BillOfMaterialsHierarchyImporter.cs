/*
 * Supplies "dbo" as the Schema of the inherited bill-of-materials hierarchy importer.
 */
namespace QuasaRia.Core.ERP.Epicor.Hierarchies.v9x
{
    public class Epicor9BillOfMaterialsHierarchyImporter : EpicorBillOfMaterialsHierarchyImporter
    {
        protected override string Schema => "dbo";
    }
}
