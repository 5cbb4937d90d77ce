using System;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Reports.Olap;


namespace QuasaRia.Core.Olap.Reports.Columns.Headings
{
    /// <summary>
    /// Class used to evaluate column header expressions.
    /// </summary>
    public class ColumnHeadingEvaluator : DslEvaluator<ColumnHeadingToken, string, string>
    {
        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="report">Report</param>
        /// <param name="tuple">Tuple to use for headings</param>
        public ColumnHeadingEvaluator(OlapReport report, OlapTuple tuple)
        {
            // The tuple is not checked here and goes to the parser as given.
            Contract.RequiresNotNull(report, nameof(report));
            this.tokenizer = new ColumnHeadingTokenizer();
            this.parser = new ColumnHeadingParser(tuple, report);
        }

        /// <summary>
        /// Used to process a column heading expression.
        /// </summary>
        /// <param name="expression"></param>
        /// <returns>The column heading value</returns>
        public string ProcessExpression(string expression)
        {
            // Null or whitespace expressions are returned unchanged without compiling.
            var retval = expression;
            try
            {
                if (!string.IsNullOrWhiteSpace(expression))
                {
                    // Curly bracket sections are rewritten into concatenation before compiling,
                    // because the parser does not read them directly.
                    expression = ReplaceCurlyBracketsWithConcat(expression);
                    this.Compile(expression);
                    retval = this.Evaluate();
                }
            }
            catch (DslParserException e)
            {
                // If something goes wrong, we want to provide a default heading.
                retval = e.Message;
            }

            // Only DslParserException is caught. Its message becomes the heading, and any other
            // exception propagates to the caller.
            return retval;
        }

    }
}
