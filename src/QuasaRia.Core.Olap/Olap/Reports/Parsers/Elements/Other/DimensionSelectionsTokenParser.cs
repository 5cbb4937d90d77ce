/*
 * Resolves a token that refers to a dimension's selections into a SelectionListMember built from
 * that dimension and the raw token text. Only the dimension part of the token matters for lookup.
 * With a report it comes from the schema for the report's cube; with a spec it comes only from
 * dimensions in the grid, matched by exact unique name. Unlike the base lookup, it skips
 * calculated members and dimensions and throws itself when nothing matches.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Calculations;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Reports.Olap;
using System.Linq;
using System.Linq.Expressions;

namespace QuasaRia.Core.Olap.Reports.Parsers.Elements.Other
{
    public class DimensionSelectionsTokenParser : OlapElementTokenParser<CalculationToken>
    {
        public DimensionSelectionsTokenParser(OlapReport report) : base(report)
        {
        }

        public DimensionSelectionsTokenParser(OlapReportSpec reportSpec) : base(reportSpec)
        {
        }

        protected override OlapElement FindOlapElement(DslToken<CalculationToken> olapToken)
        {
            var dimensionUniqueName = NameUtils.ToDimensionUniqueName(olapToken.Value);
            Dimension dimensionToUse =
                report == null
                ?
                reportSpec.DimensionsInGrid.FirstOrDefault(d => d.UniqueName == dimensionUniqueName)
                :
                report.Schema.GetDimension(report.CubeUniqueName, dimensionUniqueName);
            if (dimensionToUse == null)
            {
                throw DslParser<CalculationToken>.NewDslParserException(
                    $"Unrecognised dimension '{dimensionUniqueName}' in '{olapToken.Value}'.", olapToken);
            }
            else
            {
                // The full token text, not just the dimension name, is passed on to the member.
                return new SelectionListMember(dimensionToUse, olapToken.Value);
            }
        }

        public static string RegexPattern = RegexSyntaxPatterns.AllSelectedInDimensionPattern;
    }
}
