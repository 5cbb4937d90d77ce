/*
 * Runs the chart-of-accounts import against COAActCat and COASegValues in the "erp" schema.
 */
namespace QuasaRia.Core.ERP.Epicor.Hierarchies.v10x
{
    public class Epicor10ChartOfAccountsHierarchyImporter : EpicorChartOfAccountsHierarchyImporter
    {
        protected override string Schema => "erp";
    }
}
