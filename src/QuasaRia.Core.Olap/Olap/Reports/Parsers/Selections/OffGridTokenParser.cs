/*
 * Lists the dimensions that have a single-dimension selection in the report but sit on neither the
 * across axis nor the down axis.
 */
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Reports.Olap;

namespace QuasaRia.Core.Olap.Reports.Parsers.Selections
{
    public class OffGridTokenParser<T> : AnyFilteredTokenParser<T>
        where T : System.Enum
    {
        public OffGridTokenParser(T openParenthesisToken, T closeParenthesisToken, OlapReport report)
            : base(openParenthesisToken, closeParenthesisToken, report)
        {
        }

        protected override IEnumerable<Dimension> DimensionList()
        {
            // Selections of other kinds are skipped by OfType, and Except also drops duplicate
            // dimensions. The query is deferred, so it runs only when the result is enumerated.
            return this.report.Selections.SelectionsInOrder()
                .OfType<Core.Olap.Selections.SingleDimensionSelection>()
                .Select(s => s.Dimension)
                .Except(this.report.AcrossAxis.Dimensions)
                .Except(this.report.DownAxis.Dimensions);
        }
    }
}
