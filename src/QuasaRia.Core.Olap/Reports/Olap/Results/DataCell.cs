/*
 * Cell that carries a value: a Variant plus format styles, optional hierarchy state for expand and
 * collapse, and a benchmark created on first use. Besides the base tuple and type, the value,
 * effective formats, conditional style and hierarchy data are serialized, including a second field
 * written under the name HierarchyData; the benchmark is not.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Results;
using QuasaRia.Core.Olap.Reports.Results.Benchmarks;
using QuasaRia.Core.Olap.Reports.Results.Grouping;
using Newtonsoft.Json;
using System.Diagnostics;

namespace QuasaRia.Core.Reports.Olap.Results
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    [DebuggerDisplay("DataType = {DataType}, Value = {Value}")]
    public class DataCell : Cell
    {
        private CellBenchmarkProperties benchmark;

        [JsonProperty]
        private FormatStyle conditionalFormatStyle;

        [JsonProperty]
        private HierarchyRuntimeData hierarchyData;

        /// <summary>
        /// Both this field and hierarchyData are written to JSON; ResetNonPersistables clears only
        /// this one.
        /// </summary>
        [JsonProperty(PropertyName = "HierarchyData")]
        public HierarchyDataByRow legacyHierarchyData = null;

        private readonly object synchRoot = new object();

        #region Properties

        [JsonProperty]
        public Variant Value { get; set; }

        public VariantType DataType
        {
            get
            {
                return this.Value.DataType;
            }
        }

        public HierarchyRuntimeData HierarchyData
        {
            get
            {
                return this.hierarchyData;
            }

            set
            {
                this.hierarchyData = value;
            }
        }

        public CellBenchmarkProperties Benchmark
        {
            get
            {
                // Reading this property creates a benchmark when none exists, so HasBenchmark is
                // true from then on; check HasBenchmark first to avoid creating one.
                lock (synchRoot)
                {
                    if (benchmark == null)
                    {
                        benchmark = new CellBenchmarkProperties();
                    }
                }
                    return benchmark;
            }
        }

        public bool HasBenchmark
        {
            get { return benchmark != null; }
        }

        [JsonProperty]
        public EffectiveFormatStyle CellFormats { get; set; }

        public FormatStyle ConditionalCellFormatStyle {
            get { return conditionalFormatStyle; }
            set { conditionalFormatStyle = value; }
        }


        public bool IsExpandCollapseColumn
        {
            // Any hierarchy data, expanded or not, marks the cell as an expand/collapse cell.
            get { return HierarchyData != null; }
        }

        public bool IsExpanded
        {
            get { return HierarchyData?.Expanded ?? false; }
            // Without hierarchy data the setter does nothing and the getter stays false.
            set
            {
                if (HierarchyData != null)
                {
                    HierarchyData.Expanded = value;
                }
            }
        }

        public bool HasLeaves
        {
            get { return HierarchyData?.HasLeaves ?? false; }
        }

        public bool Visible {
            // Cells without hierarchy data are always visible; otherwise the hierarchy data
            // decides.
            get { return HierarchyData == null || HierarchyData.Visible; }
        }

        public bool UseHyperlink { get; set; }

        #endregion

        #region Constructors

        public DataCell()
        {
        }

        public DataCell(OlapTuple tuple)
            : base(tuple)
        {
        }

        #endregion

        #region Methods
        /// <summary>
        /// Creates a new Cell instance that is a copy of this instance.
        /// </summary>
        public override object Clone()
        {
            var newInstance = (DataCell)base.Clone();
            // The value is copied into a new Variant, and the benchmark is cloned only if one was
            // created, so cloning never creates a benchmark.
            newInstance.Value = new Variant(Value);
            if (this.HasBenchmark)
            {
                newInstance.benchmark = (CellBenchmarkProperties) this.benchmark.Clone();
            }

            return newInstance;
        }

        public void ResetNonPersistables()
        {
            // Only the field written under the name HierarchyData is cleared; hierarchyData and
            // all other state are kept.
            this.legacyHierarchyData = null;
        }

        #endregion
    }
}
