/*
 * Builds a result that reports no data but still carries the report's visible column headers, and
 * optionally one placeholder row. That row is made from null members and zero values. The results
 * view is then refreshed, and the report's captions and formatting are applied, in that order.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Formatting.Rows.Hierarchies;
using QuasaRia.Core.Olap.Reports.Results;
using QuasaRia.Core.Olap.Reports.Results.Grid;
using QuasaRia.Core.Reports.Olap.Captions;
using QuasaRia.Core.Reports.Olap.Columns;
using QuasaRia.Core.Reports.Olap.Plugins;
using System.Linq;

namespace QuasaRia.Core.Reports.Olap.Results
{
    public class BlankOlapQueryResult : OlapQueryResult
    {
        public override bool HasResult
        {
            // Always false, even when a placeholder row was added, so callers treat this result as
            // empty.
            get { return false; }
        }

        public BlankOlapQueryResult(OlapReportSpec reportSpec) : base(reportSpec)
        {
        }

        public BlankOlapQueryResult()
        {
        }

        public static BlankOlapQueryResult GenerateBlankResult(OlapReport report, bool includeBlankRow)
        {
            Contract.RequiresNotNull(report, nameof(report));

            BlankOlapQueryResult result = new BlankOlapQueryResult(new OlapReportSpec());
            var captions = CaptionsPlugin.GetMemberCaptionsFromPlugin(report);
            // Deferred query; each loop below evaluates it again against the report's column
            // definitions.
            var colDefs = report.ColumnDefinitions.Where(c => c.ColumnVisible);

            foreach (var colDef in colDefs)
            {
                result.ColumnHeaders.Add(colDef.ToColumnHeader(captions));
            }

            if (includeBlankRow)
            {
                // One null member per non-value column, taken from the first Dimension in that
                // column's tuple; for columns Label(A), Value(M), Label(B) the tuple is {null A,
                // null B}.
                var blankTuple = new TypedOlapTuple<Member>();
                foreach (var colDef in colDefs.Where(colDef => colDef.ColumnType != ColumnType.Value))
                {
                    var dim = colDef.Tuple.OfType<Dimension>().FirstOrDefault();
                    var nullMember = NullMember.Get(dim);
                    blankTuple.Add(nullMember);
                }

                var row = result.RawDataGrid.NewRow(blankTuple);

                foreach (var colDef in colDefs)
                {
                    if (colDef.ColumnType == ColumnType.Value)
                    {
                        var cell = new DataCell
                        {
                            CellType = CellType.Value
                        };

                        cell.AddOlapElements(blankTuple);
                        cell.AddOlapElements(colDef.Tuple);

                        // Value cells get a decimal zero and a tuple of the blank row's null
                        // members followed by the column's own elements, e.g. {null A, null B, M}.
                        cell.Value = new Variant(0m);
                        row.Add(cell);
                    }
                    else
                    {
                        var dim = colDef.Tuple.OfType<Dimension>().FirstOrDefault();
                        var nullMember = NullMember.Get(dim);
                        var cell = new DataCell { CellType = CellType.Label };

                        cell.AddOlapElement(nullMember);
                        // Label cells show the null member's evaluated caption as their value.
                        cell.Value = nullMember.EvaluateMemberCaption();
                        row.Add(cell);
                    }

                    row.RowFormat = new LeafLevelFormat
                    {
                        RowHeight = 0
                    };
                }

                result.RawDataGrid.AddRow(row);
            }

            // Passing false keeps every visible header in the view even though the only values are
            // zeros.
            result.RefreshResultsView(false);

            CaptionsPlugin.UpdateColumnHeaders(result, report);
            report.Formatting.ApplyFormattingToQueryResult(result);

            return result;
        }
    }
}
