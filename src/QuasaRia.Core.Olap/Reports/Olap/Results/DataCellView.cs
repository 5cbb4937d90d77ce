/*
 * View of one data cell in a result row. It keeps the row view it belongs to and the header tuple,
 * and exposes the cell's hierarchy, format and hyperlink state. It also works out which
 * aggregation rolls up the cell's measure.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Elements.Members.Hierarchies;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Results;
using QuasaRia.Core.Olap.Reports.Results.Grouping;
using System.Linq;

namespace QuasaRia.Core.Reports.Olap.Results
{
    public class DataCellView : BaseCellView
    {
        #region Properties - Public

        /// <summary>
        /// Gets the OlapTuple representing the header tuple for the cell (i.e. the tuple of the header of the cell's column).
        /// </summary>
        public OlapTuple HeaderTuple { get; private set; }

        /// <summary>
        /// Gets the ResultsRowView that contains this BaseCellView.
        /// </summary>
        public ResultsRowView RowView { get; private set; }

        public FormatStyle ConditionalCellFormatStyle
        {
            get { return cell.ConditionalCellFormatStyle; }
        }

        public bool UseHyperlink
        {
            get { return cell.UseHyperlink; }
        }

        public int Indentation
        {
            // Indentation and Depth fall back to 0 when the cell has no hierarchy data.
            get { return cell.HierarchyData?.Indentation ?? 0; }
        }

        public int Depth
        {
            get { return cell.HierarchyData?.Depth ?? 0; }
        }

        public bool IsExpandCollapseColumn
        {
            get { return cell.IsExpandCollapseColumn; }
        }

        public bool IsExpanded
        {
            get { return cell.IsExpanded; }
            set { cell.IsExpanded = value; }
        }

        public bool HasLeaves
        {
            get { return cell.HasLeaves; }
        }

        public bool ExpandCollapseEnabled
        {
            get
            {
                // Needs both leaves and an enabled flag in the hierarchy data; missing hierarchy
                // data gives false.
                return HasLeaves && cell.HierarchyData?.ExpandCollapseEnabled == true;
            }
        }

        public bool Visible
        {
            get { return cell.Visible; }
        }

        public HierarchyRuntimeData HierarchyData
        {
            get
            {
                return cell.HierarchyData;
            }
        }

        #endregion


        public DataCellView(ColumnHeader header, DataCell cell, ResultsRowView row)
            : base(header, cell)
        {
            Contract.RequiresNotNull(row, nameof(row));

            // Holds the header's tuple instance, not a copy.
            HeaderTuple = header.Tuple;
            RowView = row;
        }

        #region Methods - Public

        /// <returns>
        /// The aggregation element of the measures dimenion of the current tuple
        /// or <see cref="Aggregation.Sum"/> if no measure-element is found.
        /// </returns>
        public Aggregation GetRollupAggregation()
        {
            // Sum is the fallback when there is no measure member or no rollup member, or when the
            // rollup neither relates to an AllMember nor has a level.
            var aggregation = Aggregation.Sum;
            var measureMember =
                cell.Tuple.OfType<Member>().FirstOrDefault(m => m.Dimension is MeasuresDimension);

            var rollup = cell.Tuple.OfType<RollupMember>().FirstOrDefault();

            // Both a measure member (the first member whose dimension is a MeasuresDimension) and
            // a RollupMember must be in the cell's tuple; e.g. a tuple holding only members of
            // other dimensions returns Sum.
            if (measureMember != null && rollup != null)
            {
                // An AllMember related to the rollup is asked first, and the rollup's level is
                // consulted only otherwise.
                if (rollup.RelatedMember is AllMember)
                {
                    aggregation = ((AllMember) rollup.RelatedMember).GetAggregationForMeasureMember(measureMember);
                }
                else if (rollup.Level != null)
                {
                    aggregation = rollup.Level.GetAggregationForMeasureMember(measureMember);
                }
            }
            return aggregation;
        }

        public override void Dispose()
        {
            // Overrides rather than extends the base Dispose: the row reference is dropped,
            // breaking the link back to the ResultsRowView, and the shared flag is set here.
            if (disposed == false)
            {
                RowView = null;
                disposed = true;
            }
        }

        #endregion
    }
}
