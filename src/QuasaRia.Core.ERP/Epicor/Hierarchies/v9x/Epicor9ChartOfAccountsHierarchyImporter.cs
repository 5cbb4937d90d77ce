/*
 * Runs the chart-of-accounts import against COAActCat and COASegValues in the "dbo" schema.
 */
namespace QuasaRia.Core.ERP.Epicor.Hierarchies.v9x
{
    public class Epicor9ChartOfAccountsHierarchyImporter : EpicorChartOfAccountsHierarchyImporter
    {
        protected override string Schema => "dbo";
    }
}
