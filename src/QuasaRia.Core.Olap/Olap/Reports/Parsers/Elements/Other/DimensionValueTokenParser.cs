/*
 * Resolves a dimension-value token into a TupleValueMember for its dimension, and allows it only
 * when the dimension's data source type passes TupleValueMember's numeric check. Lookup skips the
 * calculated elements of the base class. With a report it uses the schema for the report's cube;
 * with a spec it searches only dimensions that appear among the members of the tuples that
 * calculations depend on. Unknown dimensions throw here instead of returning null to the base
 * Parse.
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
using System;
using System.Linq.Expressions;

namespace QuasaRia.Core.Olap.Reports.Parsers.Elements.Other
{
    public class DimensionValueTokenParser : OlapElementTokenParser<CalculationToken>
    {
        public DimensionValueTokenParser(OlapReport report) : base(report)
        {
        }

        public DimensionValueTokenParser(OlapReportSpec reportSpec) : base(reportSpec)
        {
        }

        protected override OlapElement FindOlapElement(DslToken<CalculationToken> olapToken)
        {
            var dimensionUniqueName = NameUtils.ToDimensionUniqueName(olapToken.Value);
            // With a spec, the nested FirstNonDefaultResult calls walk CalculationOrder, each
            // calculation's DependentOn tuples and their members, taking the dimension of the
            // first member whose dimension unique name matches; a dimension used by no calculation
            // is not found.
            Dimension dimensionToUse =
                report == null
                ?
                reportSpec.CalculationOrder
                    .FirstNonDefaultResult(
                        c => c.DependentOn
                        .FirstNonDefaultResult(t => t.FirstNonDefaultResult(
                            m => m.Dimension.UniqueName == dimensionUniqueName ? m.Dimension : null)))
                :
                report.Schema.GetDimension(report.CubeUniqueName, dimensionUniqueName);
            if (dimensionToUse == null)
            {
                throw DslParser<CalculationToken>.NewDslParserException(
                    $"Unrecognised dimension '{dimensionUniqueName}' in '{olapToken.Value}'.", olapToken);
            }
            else
            {
                return new TupleValueMember(dimensionToUse, olapToken.Value);
            }
        }

        protected override Expression ExpressionFromOlapElement(
            DslParser<CalculationToken> parser, OlapElement olapElement, DslToken<CalculationToken> olapToken)
        {
            // The throw expression covers any element that is not a TupleValueMember, which keeps
            // the cast from yielding a null dimension.
            var dimension =
                (olapElement as TupleValueMember ??
                    throw DslParser<CalculationToken>.NewDslParserException(
                        $"Could not find the Tuple Value member associated with '{olapToken.Value}'.", olapToken))
                .Dimension;

            if (!TupleValueMember.IsAllowedTupleValueMemberDataType(dimension.DataSourceDataType))
            {
                throw DslParser<CalculationToken>.NewDslParserException(
                    "The .Value modifier can only be used with dimensions whose members are numbers, " +
                    $"but dimension '{dimension.Name}' has type '{dimension.DataSourceDataType.Name}'.", olapToken);
            }
            return base.ExpressionFromOlapElement(parser, olapElement, olapToken);
        }

        public static string RegexPattern = RegexSyntaxPatterns.DimensionValuePattern;
    }
}
