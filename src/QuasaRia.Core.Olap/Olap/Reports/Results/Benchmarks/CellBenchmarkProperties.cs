using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Reports.Results.Grouping;
using System;

namespace QuasaRia.Core.Olap.Reports.Results.Benchmarks
{
    /// <summary>
    /// Records how one cell differs from the benchmark run.
    /// </summary>
    public class CellBenchmarkProperties : ICloneable
    {
        public bool HasVariance
        {   
            get 
            {
                // Any single flag marks a variance. Value is informational only and does not
                // count.
                return (this.RowAdded || this.RowMissing || this.ColumnAdded || this.ColumnRemoved || this.HasValueVariance || this.HierarchyDataDifferent || this.FormattingDifferent);
            }
        }

        /// <summary>
        /// Indicates a row that had no match in the benchmark results
        /// </summary>
        public bool RowAdded { get; set; }

        /// <summary>
        /// Indicates a row no longer exists in our results as compared to a benchmark
        /// </summary>
        public bool RowMissing { get; set; }

        /// <summary>
        /// Indicates a column that had no match in the benchmark results
        /// </summary>
        public bool ColumnAdded { get; set; }

        /// <summary>
        /// Indicates a column no longer exists in our results as compared to a benchmark
        /// </summary>
        public bool ColumnRemoved { get; set; }

        /// <summary>
        /// Specifies that there is differences in the cells formatting to its benchmarked value
        /// </summary>
        public bool FormattingDifferent { get; set; }

        /// <summary>
        /// Indicates a value variance between our value and the a benchmark's value
        /// </summary>
        public bool HasValueVariance { get; set; }

        /// <summary>
        /// Informational property provided for rules evaluation. Allows access to the calculated value that was
        /// benchmarked
        /// </summary>
        public Variant Value { get; set; }

        public HierarchyRuntimeData HierarchyData { get; set; }
        
        /// <summary>
        /// The mere presence of HierarchyData counts as a difference, so it should be set only when
        /// the hierarchies differ.
        /// </summary>
        public bool HierarchyDataDifferent { get { return this.HierarchyData != null; } }

        #region Implementation of ICloneable

        public object Clone()
        {
            // Shallow copy, so Value and HierarchyData are shared with the source.
            return this.MemberwiseClone() as CellBenchmarkProperties;
        }

        #endregion
    }
}
