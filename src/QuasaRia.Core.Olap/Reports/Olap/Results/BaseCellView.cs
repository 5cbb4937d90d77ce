/*
 * Presents one DataCell together with the ColumnHeader of its column as a read-only view. Nearly
 * every property forwards to the wrapped cell, while the hidden and whitespace checks read the
 * header. DataCellView and HeaderCellView build on it, and Dispose here only marks the view as
 * disposed.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Results;
using QuasaRia.Core.Olap.Reports.Results.Benchmarks;
using QuasaRia.Core.Reports.Olap.Plugins;
using System.Diagnostics;
using System.Linq;

namespace QuasaRia.Core.Reports.Olap.Results
{
    [DebuggerDisplay("{GetType().Name,nq} - Value: {Value,nq}")]
    public abstract class BaseCellView : System.IDisposable
    {
        /// <summary>
        /// Shared with subclasses, which read hierarchy, format and hyperlink data straight from
        /// it; the view holds the cell itself, so changes to the cell show through.
        /// </summary>
        protected DataCell cell;
        protected bool disposed;

        #region Properties - Public

        public CellBenchmarkProperties Benchmark
        {
            get
            {
                return cell.Benchmark;
            }
        }

        public bool HasBenchmark
        {
            get { return cell.HasBenchmark; }
        }

        /// <summary>
        /// The tuple for the cell, as a collection of one or more <i>OlapElement</i>s.
        /// </summary>
        public OlapTuple Tuple
        {
            get { return cell.Tuple; }
        }

        /// <summary>
        /// The column header of the cell.
        /// </summary>
        public ColumnHeader ColumnHeader { get; }

        /// <summary>
        /// Gets the CellType of the cell.
        /// </summary>
        public CellType CellType {
            get { return cell.CellType; }
        }

        public VariantType DataType
        {
            get { return cell.DataType; }
        }

        public object Value
        {
            get { return VariantValue.Value(); }
        }

        public Variant VariantValue {
            get { return cell.Value; }
        }

        public EffectiveFormatStyle CellFormats
        {
            get { return cell.CellFormats; }
        }

        public bool HasCombinedFormatStyle {
            // False when the cell has no effective formats or they hold no combined style;
            // alignment readers in subclasses need this to be true.
            get { return CellFormats?.CombinedFormatStyle != null; }
        }

        public bool IsHiddenColumn {
            get { return !ColumnHeader.Visible; }
        }

        public bool IsWhitespaceColumn {
            // True only when the header tuple's first element is a WhitespaceDimension; an empty
            // header tuple gives false.
            get { return (ColumnHeader.Tuple.Elements.FirstOrDefault() as WhitespaceDimension) != null; }
        }

        public bool IsHierarchyLabelRow {
            // Looks for a LabelMember anywhere in the cell's tuple, not only in the first
            // position.
            get { return cell.Tuple.OfType<LabelMember>().Any(); }
        }

        #endregion


        /// <exception cref="ContractException">Thrown when any arguments are null</exception>
        public BaseCellView(ColumnHeader columnHeader, DataCell cell)
        {
            Contract.RequiresNotNull(columnHeader, nameof(columnHeader));
            Contract.RequiresNotNull(cell, nameof(cell));
            // The header tuple is checked here because IsWhitespaceColumn reads it without a null
            // check.
            Contract.RequiresNotNull(columnHeader.Tuple, nameof(columnHeader.Tuple));

            ColumnHeader = columnHeader;
            this.cell = cell;
        }


        #region Methods - Public

        public virtual void Dispose()
        {
            // Only sets the flag; the wrapped cell and header are left untouched, and later calls
            // do nothing.
            if (disposed == false)
            {
                disposed = true;
            }
        }

        #endregion
    }
}
