using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Selections;
using Humanizer;



namespace QuasaRia.Core.Olap.Reports.Parsers.Selections
{
    /// <summary>
    /// The class that handles parsing the arguments for the Filter(...) expression
    /// </summary>
    public class FilterTokenParser<T> : ITokenParser<T>
        where T : Enum
    {
        private T openParenthesisToken;
        private T closeParenthesisToken;
        private T[] dimensionTokens;
        private T[] otherListTokens;
        private QuasaRia.Core.Reports.Olap.OlapReport report;

        public FilterTokenParser(T openParenthesisToken, T closeParenthesisToken, T[] dimensionTokens, T[] otherListTokens, QuasaRia.Core.Reports.Olap.OlapReport report)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
            this.report = report;
            this.dimensionTokens = dimensionTokens;
            this.otherListTokens = otherListTokens;
        }

        public virtual Expression Parse(DslParser<T> parser)
        {
            // Discard the Filter( token
            parser.DiscardToken();

            string dimensionUniqueName = null;
            parser.DiscardToken(this.openParenthesisToken);

            // store a id to each selection part e.g. Dimension[A], X, OnGrid
            List<ISelection> selections = new List<ISelection>();

            IEnumerable<ISelection> reportSelections = this.report.Selections.SelectionsInOrder();

            // Two argument forms are accepted: a single dimension reference, or a token that
            // yields a list of dimensions such as an axis or grid function.
            if (this.dimensionTokens.Any(t => t.Equals(parser.LookaheadFirst.Token)))
            {
                // Argument was a dimension[...]
                if (parser.ParseNextToken() is ConstantExpression constantExpression)
                {
                    // The dimension token parses to a constant whose value is the dimension's
                    // unique name, matched below ignoring case.
                    dimensionUniqueName = constantExpression.Value.ToString();
                }

                // Only the first report selection containing that dimension is taken; if none
                // matches, null is added and dropped before returning.
                selections.Add(reportSelections.FirstOrDefault(s => s.Dimensions.Select(d => d.UniqueName).Any(n => n.Equals(dimensionUniqueName, StringComparison.OrdinalIgnoreCase))));
            }
            else if (this.otherListTokens.Contains(parser.LookaheadFirst.Token))
            {
                // Argument was a list of types as defined by otherListTokens
                if (parser.ParseNextToken() is ConstantExpression constantExpression)
                {
                    if (constantExpression.Value is IEnumerable<Core.Olap.Elements.Dimensions.Dimension> dimensionList)
                    {
                        foreach (Dimension dim in dimensionList)
                        {
                            // Dimensions are matched by Contains here, not by unique name, so each
                            // list entry must be the same dimension instance held in the report's
                            // selections.
                            selections.Add(reportSelections.FirstOrDefault(s => s.Dimensions.Contains(dim)));
                        }
                    }
                }
            }
            else
            {
                // Unrecognised or no parameter passed to the Filter function.
                string validTokensString = String.Empty;
                string joiner = String.Empty;
                // The error message lists only the dimension tokens, not the list tokens. Two
                // tokens give "A or B" before humanizing to lower case.
                foreach (var token in this.dimensionTokens)
                {
                    validTokensString += joiner + token.ToString();
                    joiner = " or ";
                }

                throw new DslParserException($"Expected {validTokensString.Humanize(Humanizer.LetterCasing.LowerCase)} but found {parser.LookaheadFirst.Token}");
            }

            // The closing parenthesis is required; Filter has no bare form.
            parser.DiscardToken(this.closeParenthesisToken);

            // Remove empty selections.
            // Basically if token passed as part of the filter function to filter results return
            // no members for that dimension, then there is no filter to be applied to that
            // dimension
            return Expression.Constant(new List<SingleDimensionSelection>(selections.Where(s => s != null && !s.IsEmpty).OfType<SingleDimensionSelection>()).AsEnumerable());
        }
    }
}
