using QuasaRia.Core.Olap.Elements.Hierarchies;
using Newtonsoft.Json;

namespace QuasaRia.Core.ERP.Generic.Hierarchies
{
    /// <summary>
    /// The hierarchy import arguments for Bill of Materials hierarchies.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class BillOfMaterialsHierarchyImportArguments : HierarchyImportArguments
    {
        /// <summary>
        /// Gets/sets the <see cref="HierarchyAggregation"/> to use for aggregated nodes.
        /// See <see cref="HierarchyAggregation.Plus"/> and <see cref="HierarchyAggregation.Minus"/> - all others are not valid for bom hierarchies.
        /// If the value is not either of those then will keep the current value which defaults to subtract.
        /// </summary>
        public HierarchyAggregation AggregationOperator
        {
            get { return aggregationOperator; }
            // Values other than Sum or Subtract are ignored without an error, so the setter cannot
            // make the operator invalid.
            set
            {
                if (value == HierarchyAggregation.Plus ||
                    value == HierarchyAggregation.Minus)
                {
                    aggregationOperator = value;
                }
            }
        }

        /// <summary>
        /// The field, not the property, is serialized, and the default is written too.
        /// Deserializing therefore skips the property's filtering.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        HierarchyAggregation aggregationOperator = HierarchyAggregation.Minus;

        /// <summary>
        /// Creates an instance of <see cref="BillOfMaterialsHierarchyImportArguments"/>.
        /// </summary>
        /// <param name="hierarchyImporterSetting">The <see cref="HierarchyImporterSetting"/></param>
        [JsonConstructor]
        public BillOfMaterialsHierarchyImportArguments(HierarchyImporterSetting hierarchyImporterSetting) : base(hierarchyImporterSetting)
        {
        }
    }
}
