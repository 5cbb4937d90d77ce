using QuasaRia.Core.ERP.Generic.Hierarchies;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Hierarchies;

namespace QuasaRia.Core.ERP.Pritenex.Hierarchies.ApiV2
{
    /// <summary>
    /// Base for Pritenex chart-of-accounts importers. It only declares the row shapes used for
    /// segment values and parent links.
    /// </summary>
    public abstract class PritenexChartOfAccountsHierarchyImporter : ParentChildHierarchyImporter
    {
        public override bool AllowHierarchyTrimming => true;

        protected class SegmentValue
        {
            public string Id { get; set; }
            public string Company { get; set; }
            public string Chart { get; set; }
            public string AccountNumber { get; set; }
            public string AccountName { get; set; }
        }

        protected class AccountRelationship
        {
            public string GLAccount { get; set; }
            public string ParentAccountNum { get; set; }
        }
    }
}
