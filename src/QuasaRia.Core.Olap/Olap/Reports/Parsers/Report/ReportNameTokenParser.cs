/*
 * Parses a report-name keyword into a constant holding the name of the report given at
 * construction. An optional pair of parentheses may follow the keyword.
 */
using System;
using System.Linq.Expressions;
using QuasaRia.Core.DSLs;
using Humanizer;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Captions;


namespace QuasaRia.Core.Olap.Reports.Parsers.Report
{
    public class ReportNameTokenParser<T>
        : ITokenParser<T>
        where T : Enum
    {
        private T openParenthesisToken;
        private T closeParenthesisToken;
        private OlapReport report;

        public ReportNameTokenParser(T openParenthesisToken, T closeParenthesisToken, OlapReport report)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
            this.report = report;
        }

        public Expression Parse(DslParser<T> parser)
        {
            // Drops the keyword token itself.
            parser.DiscardToken();

            // The parentheses are optional, but when present they must be empty, because the
            // closing token has to follow the opening one directly.
            if (parser.LookaheadFirst.Token.Equals(openParenthesisToken))
            {
                parser.DiscardToken();
                parser.DiscardToken(closeParenthesisToken);
            }

            // The name is read during parsing and embedded as a string constant.
            return Expression.Constant(this.report.Name);
        }
    }
}
