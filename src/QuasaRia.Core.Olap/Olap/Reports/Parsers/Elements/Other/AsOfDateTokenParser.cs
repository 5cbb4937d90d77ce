/*
 * Resolves the report's AsOfDate variable and returns it either as its variable member or as a
 * DslDateTime, depending on the Return setting. The parenthesis pair after the keyword is optional
 * and takes no arguments, so both the bare keyword and the keyword followed by an empty pair are
 * accepted. When a report was supplied, the variable comes from the report's VariablesPlugin;
 * otherwise it comes from the spec's variable list. Only the first AsOfDate variable dimension
 * found is used.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.DSLs.DataTypes;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing.Dates;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members.Data.Values.Dates;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using System;
using System.Linq;
using System.Linq.Expressions;

namespace QuasaRia.Core.Olap.Reports.Parsers.Elements.Other
{
    public class AsOfDateTokenParser<T> : ITokenParser<T> where T : Enum
    {
        public enum ReturnType
        {
            Member, Date
        }

        private T openParenthesisToken;
        private T closeParenthesisToken;
        public ReturnType Return { get; set; }
        private OlapReport report;
        private OlapReportSpec reportSpec;

        public AsOfDateTokenParser(T openParenthesisToken, T closeParenthesisToken, ReturnType returnType, OlapReport report)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
            Return = returnType;
            this.report = report;
        }

        public AsOfDateTokenParser(T openParenthesisToken, T closeParenthesisToken, ReturnType returnType, OlapReportSpec reportSpec)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
            Return = returnType;
            this.reportSpec = reportSpec;
        }

        public virtual Expression Parse(DslParser<T> parser)
        {
            var dslToken = parser.DiscardToken();
            // Only an empty pair is consumed here; anything other than the close parenthesis after
            // the open one is left to DiscardCloseParenthesisToken, which also receives the
            // keyword token.
            if (parser.LookaheadFirst.Token.Equals(openParenthesisToken))
            {
                parser.DiscardToken();
                parser.DiscardCloseParenthesisToken(closeParenthesisToken, dslToken);
            }
            AsOfDateVariableDimension asOfDateDim;
            if (report != null)
            {
                // If the report has no VariablesPlugin, the null-conditional chain yields null and
                // the missing-variable exception below is thrown.
                asOfDateDim =
                    report.PluginManager
                    .GetIfExists<VariablesPlugin>()
                    ?.AllVariables()
                    .OfType<AsOfDateVariableDimension>().FirstOrDefault();
            }
            else
            {
                asOfDateDim =
                    reportSpec.Variables
                    .OfType<AsOfDateVariableDimension>().FirstOrDefault();
            }
            if (asOfDateDim != null)
            {
                // The dimension's first member must be an AsOfDateVariableMember, otherwise the
                // cast throws an InvalidCastException.
                var asOfDate = (AsOfDateVariableMember)asOfDateDim.Members.First();
                if (Return == ReturnType.Member)
                {
                    return Expression.Constant(asOfDate);
                }
                else
                {
                    return Expression.Constant(new DslDateTime(asOfDate.AsOfDate));
                }
            }
            else
            {
                throw DslParser<T>.NewDslParserException(
                    $"The AsOfDate variable has not been defined.", dslToken);
            }
        }
    }
}
