/*
 * Turns a DSL text into a compiled delegate and runs it against an input value. Compile passes the
 * text through the subclass-supplied tokenizer and parser, wraps the parser's expression tree in a
 * lambda over one TInput parameter, and caches the compiled delegate. Evaluate then calls that
 * cached delegate, so Compile must succeed first. Parse errors are rethrown with the source text
 * attached, and lambda or compile failures are wrapped the same way. A static helper rewrites
 * brace-interpolated text into a DSL Concat(...) call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using QuasaRia.Core.Contracts;
using System.Text;

namespace QuasaRia.Core.DSLs
{
    /// <summary>
    /// Subclasses must assign tokenizer and parser before calling Compile, since both start out
    /// null and are used without a check.
    /// </summary>
    public abstract class DslEvaluator<TToken, TInput, TOutput> where TToken : Enum
    {
        protected DslTokenizer<TToken> tokenizer = null;
        protected DslParser<TToken> parser = null;

        protected List<TokenToInjectExternalHandlerParser<TToken>> tokenToInjectedExternalHandlerList = new List<TokenToInjectExternalHandlerParser<TToken>>();

        /// <summary>
        /// Null until Compile succeeds. It is reset at the start of every Compile, so a failed
        /// compile leaves no earlier delegate behind to be evaluated.
        /// </summary>
        protected Func<TInput, TOutput> function;

        /// <summary>
        /// Copied from the parser only after a non-null parse. It reports the type of the parser's
        /// combined expression, which need not be TOutput.
        /// </summary>
        public Type ResultType { get; private set; }

        public virtual void Compile(string input)
        {
            Contract.RequiresNotNullOrEmpty(input, "Parameter input cannot be null or empty.");

            // Clear any previously compiled lambda expressions.
            this.function = null;

            IEnumerable<DslToken<TToken>> tokens = this.tokenizer.Tokenize(input);

            // The parser builds its tree against this same ParameterExpression object, and the
            // lambda below binds it by identity. The name string is only descriptive.
            ParameterExpression inputParameter = Expression.Parameter(typeof(TInput), "Parameter of type " + typeof(TInput).Name);

            Expression linqExpression = null;

            try
            {
                // Parse the tokens into an expression.
                linqExpression = this.parser.Parse(tokens, inputParameter);
            }
            catch(DslParserException e)
            {
                // The parser never sees the source text, so it is attached here. Using throw;
                // keeps the original stack trace.
                e.Expression = input;
                throw;
            }
            
            if (linqExpression == null)
            {
                // The base parser yields null when no top-level expression was produced, for
                // example when every token was discarded as whitespace.
                throw new DslParserException($"Parser returned null for expression '{input}'.") { Expression = input };
            }

            this.ResultType = this.parser.ResultType;

            // Now create a lambda expression from the expression returned by the parser.
            string step = "Expression.Lambda";
            try
            {
                // Expression.Lambda throws when the body's type does not fit TOutput. That failure
                // is reported below with step "Expression.Lambda".
                Expression<Func<TInput, TOutput>> functionExpression = Expression.Lambda<Func<TInput, TOutput>>
                (
                    linqExpression,
                    new ParameterExpression[] { inputParameter }
                );

                step = "Expression.Compile";
                this.function = functionExpression.Compile();
            }
            catch(Exception e)
            {
                throw new DslParserException($"An error occurred (at {step}) while compiling the expression '{input}'.", e) { Expression = input };
            }
        }

        public TOutput Evaluate(TInput input)
        {
            Contract.RequiresNotNull(this.function, "Must call Compile() first.");

            return this.function(input);
        }

        /// <summary>
        /// Non-throwing variant: a failure inside the delegate is returned through exception and
        /// the result is default(TOutput). The Compile check still throws, because it runs outside
        /// the try.
        /// </summary>
        public TOutput Evaluate(TInput input, out Exception exception)
        {
            Contract.RequiresNotNull(this.function, "Must call Compile() first.");

            TOutput output = default(TOutput);

            exception = null;
            try
            {
                output = this.function(input);
            }
            catch(Exception e)
            {
                exception = e;
            }

            return output;
        }

        /// <summary>
        /// For expressions that never read the parameter; the delegate receives default(TInput).
        /// </summary>
        protected TOutput Evaluate()
        {
            return Evaluate(default(TInput));
        }

        /// <summary>
        /// Splits the text into brace segments and runs of non-brace text. Brace contents become
        /// raw DSL terms and other runs become quoted literals, for example "Total {A} of {B}"
        /// gives Concat("Total ",A," of ",B). A lone brace that forms no pair matches neither
        /// pattern and is skipped by the scan. Null or whitespace input returns an empty string.
        /// </summary>
        protected static string ReplaceCurlyBracketsWithConcat(string expression)
        {
            StringBuilder parsedExpression = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(expression))
            {
                var findQuotesInExpressionRegex = new System.Text.RegularExpressions.Regex("{[^}]*}|[^{}]+");

                var foundQuotesInExpression = findQuotesInExpressionRegex.Match(expression);

                parsedExpression.Append("Concat(");
                while (foundQuotesInExpression.Success)
                {
                    var foundValueInExpression = foundQuotesInExpression.Value;
                    if (foundValueInExpression.Count() > 0 && foundValueInExpression.Substring(0, 1) == "{")
                    {
                        // Every brace is stripped and the inner text is appended verbatim, so it
                        // is parsed as a DSL expression.
                        foundValueInExpression = foundValueInExpression.Replace("{", "").Replace("}", "");
                        parsedExpression.Append(foundValueInExpression);
                    }
                    else
                    {
                        // Literal runs are wrapped in double quotes as they stand, so they reach
                        // the DSL as string constants.
                        parsedExpression.Append('"');
                        parsedExpression.Append(foundValueInExpression);
                        parsedExpression.Append('"');
                    }
                    parsedExpression.Append(",");
                    foundQuotesInExpression = foundQuotesInExpression.NextMatch();
                }

                // 7 is the length of "Concat(". A longer builder means at least one segment plus a
                // trailing comma was appended, and that comma is dropped. With no matches the
                // result is "Concat()".
                if (parsedExpression.Length > 7)
                    parsedExpression.Remove(parsedExpression.Length - 1, 1);

                parsedExpression.Append(")");
            }

            return parsedExpression.ToString();
        }
    }
}
