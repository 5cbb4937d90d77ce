/*
 * Turns a report title expression into text. The tokenizer and parser are built for one report.
 * The expression's curly-bracket parts are rewritten before it is compiled and evaluated. Extra
 * tokens can be registered, and each is handled by a callback.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.Reports.Olap;
using System;

namespace QuasaRia.Core.Olap.Reports.Title
{
    public class TitleEvaluator : DslEvaluator<TitleToken, string, string>
    {
        public TitleEvaluator(OlapReport report)
        {
            Contract.RequiresNotNull(report, "report");
            this.tokenizer = new TitleTokenizer();
            this.parser = new TitleParser(report);
        }

        public string ProcessExpression(string expression, bool suppressDslExceptions = true)
        {
            // Null, empty or whitespace input is returned as it is, without compiling.
            var expressionToReturn = expression;

            try
            {
                if (!string.IsNullOrWhiteSpace(expression))
                {
                    var cleanExpression = ReplaceCurlyBracketsWithConcat(expression);
                    Compile(cleanExpression);
                    expressionToReturn = Evaluate();
                }
            }
            catch (DslParserException ex)
            {
                if (suppressDslExceptions)
                {
                    // When exceptions are suppressed, the parser's error message becomes the title
                    // text, so a bad expression is visible rather than failing the report.
                    expressionToReturn = ex.Message;
                }
                else
                {
                    throw;
                }
            }

            return expressionToReturn;
        }

        public void AddExternalTokenHandler(TitleToken token, Func<object> operation)
        {
            // The injected parser reads a parenthesised part and runs the operation. It is also
            // stored in the evaluator's list so it lives as long as the parser.
            var externalParser = new TokenToInjectExternalHandlerParser<TitleToken>(TitleToken.OpenParenthesis, TitleToken.CloseParenthesis, operation);
            this.tokenToInjectedExternalHandlerList.Add(externalParser);
            this.parser.AddParser(token, () => externalParser.Parse(this.parser));   
        }
    }
}
