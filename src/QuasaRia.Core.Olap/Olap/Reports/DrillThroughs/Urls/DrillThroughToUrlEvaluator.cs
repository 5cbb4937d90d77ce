/*
 * Evaluates URL expressions for drill throughs. It converts the curly-bracket syntax to
 * concatenation, then compiles with a tokenizer and a parser bound to the report, and evaluates
 * against a tuple to produce a string. Compile must run before Evaluate, because the compiled
 * state lives in the inherited evaluator.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Reports.Olap;

namespace QuasaRia.Core.Olap.Reports.DrillThroughs.Urls
{
    public class DrillThroughToUrlEvaluator : DslEvaluator<DrillThroughToUrlToken, OlapTuple, string>
    {
        public DrillThroughToUrlEvaluator(OlapReport report)
        {
            Contract.RequiresNotNull(report, "report");
            tokenizer = new DrillThroughToUrlTokenizer();
            // The tokenizer and parser are fields of the inherited DslEvaluator; the parser
            // receives the report so that it can resolve report elements during parsing.
            parser = new DrillThroughToUrlParser(report);
        }

        public string ProcessExpression(string expression, OlapTuple tuple)
        {
            Contract.RequiresNotNullOrEmpty(expression, "expression");
            Contract.RequiresNotNull(tuple, "tuple");

            // The expression is recompiled on every call, so the evaluation always uses the
            // expression passed here and not an earlier one.
            this.Compile(expression);
            return base.Evaluate(tuple);
        }

        public override void Compile(string expression)
        {
            Contract.RequiresNotNullOrEmpty(expression, "expression");
            //convert curly bracket syntax to concat syntax
            
            var replacedWithConcats = ReplaceCurlyBracketsWithConcat(expression);
            // The base compiler only ever sees the rewritten expression, so both ProcessExpression
            // and validation go through this conversion.
            base.Compile(replacedWithConcats);
        }
    }
}
