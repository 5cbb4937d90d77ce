/*
 * Recursive-descent parsing framework over an enum token type. A subclass registers one
 * Func<Expression> per token kind with AddParser, and Parse repeatedly dispatches on
 * LookaheadFirst until it reaches the sequence terminator. Registered parsers consume input
 * through the Discard helpers, which shift the two lookahead slots, refill them from tokenStack,
 * pad with terminator tokens once input runs out, and skip whitespace. The ParseNextTokenTo
 * helpers parse one operand and coerce it to DslString, DslDateTime, DslBoolean or DslDecimal,
 * throwing DslParserException with a 1-based position when it does not fit. Top-level results are
 * joined into one string expression by CombineExpressions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.DSLs.DataTypes;
using QuasaRia.Core.Extensions;
using Variant = QuasaRia.Core.Data.Variant;

namespace QuasaRia.Core.DSLs
{
    public abstract class DslParser<T> where T : Enum
    {
        /// <summary>
        /// Reflection handles looked up once per closed generic type and reused by the coercion
        /// helpers to emit constructor calls into expression trees.
        /// </summary>
        private static readonly ConstructorInfo dslDecimalVariantConstructor = typeof(DslDecimal).GetConstructor(new Type[] { typeof(Variant) });
        private static readonly ConstructorInfo dslStringStringConstructor = typeof(DslString).GetConstructor(new Type[] { typeof(string) });
        private static readonly ConstructorInfo dslStringObjectConstructor = typeof(DslString).GetConstructor(new Type[] { typeof(object) });
        private static readonly ConstructorInfo dslStringVariantConstructor = typeof(DslString).GetConstructor(new Type[] { typeof(Variant) });
        private static readonly ConstructorInfo dslBooleanVariantConstructor = typeof(DslBoolean).GetConstructor(new Type[] { typeof(Variant) });
        private static readonly ConstructorInfo dslBooleanDslDecimalConstructor = typeof(DslBoolean).GetConstructor(new Type[] { typeof(DslDecimal) });
        private static readonly ConstructorInfo dslDateTimeVariantConstructor = typeof(DslDateTime).GetConstructor(new Type[] { typeof(Variant) });

        private static readonly MethodInfo dslDataTypeToDslStringMethod = typeof(IDslDataType).GetMethod(nameof(IDslDataType.ToDslString), Type.EmptyTypes);
        private static readonly MethodInfo objectToStringMethod = typeof(object).GetMethod(nameof(object.ToString), Type.EmptyTypes);

        /// <summary>
        /// Both are replaced by the constructor arguments. The terminator must differ from the
        /// whitespace token, or DiscardWhitespace would never stop once input is exhausted.
        /// </summary>
        private readonly T sequenceTerminator = default;
        private readonly T whitespaceToken = default;

        /// <summary>
        /// Holds the tokens not yet moved into the two lookahead slots. The next token to read is
        /// on top.
        /// </summary>
        protected Stack<DslToken<T>> tokenStack;

        /// <summary>
        /// One parser per token kind. AddParser overwrites an existing entry for the same token.
        /// </summary>
        protected Dictionary<T, Func<Expression>> parsers = new Dictionary<T, Func<Expression>>();

        /// <summary>
        /// Set by Parse so registered parsers can reference the lambda parameter that Compile
        /// binds.
        /// </summary>
        protected ParameterExpression inputParameter;

        /// <summary>
        /// The token being dispatched on. After any DiscardToken call it is never a whitespace
        /// token.
        /// </summary>
        public DslToken<T> LookaheadFirst { get; protected set; }

        public DslToken<T> LookaheadSecond { get; protected set; }

        /// <summary>
        /// Set by CombineExpressions to the type of the final expression, or to null when nothing
        /// was parsed.
        /// </summary>
        public Type ResultType { get; protected set; }

        public ParameterExpression InputParameter => this.inputParameter;

        public DslParser(T sequenceTerminator, T whitespaceToken)
        {
            this.sequenceTerminator = sequenceTerminator;
            this.whitespaceToken = whitespaceToken;
        }

        public void AddParser(T token, Func<Expression> parser)
        {
            this.parsers[token] = parser;
        }

        /// <summary>
        /// Requires at least one token, because Stack.Pop throws on an empty stack. Each registered
        /// parser must advance LookaheadFirst; a parser that consumes nothing makes this loop
        /// repeat forever.
        /// </summary>
        public virtual Expression Parse(IEnumerable<DslToken<T>> tokens, ParameterExpression param)
        {
            this.inputParameter = param;

            // The stack holds the tokens to be processed. We reverse the enumerable so they are
            // pulled off the stack start the expression start and work towards the end.
            this.tokenStack = new Stack<DslToken<T>>(tokens.Reverse());

            // Pop off the first two tokens. From these we can decide that to do to start parsing.
            this.LookaheadFirst = this.tokenStack.Pop();
            // With a single token the second slot starts out null rather than holding a
            // terminator.
            this.LookaheadSecond = this.tokenStack.Count > 0 ? this.tokenStack.Pop() : null;

            // Variable to hold each top level expression to be combined into a single expression
            // at the end of this method.
            List<Expression> linqExpressions = new List<Expression>();

            T currentToken;
            Expression linqExpression;
            do
            {
                linqExpression = this.ParseNextToken();
                // Parsers such as DiscardTokenParser return null for tokens that contribute
                // nothing, so those are not collected.
                if (linqExpression != null)
                {
                    linqExpressions.Add(linqExpression);
                }
                // Read after the parser ran, because the parser has moved the lookahead. The loop
                // stops as soon as the terminator reaches the first slot.
                currentToken = this.LookaheadFirst.Token;
            }
            while (!currentToken.Equals(this.sequenceTerminator)); // Grab all the tokens.

            // Combine into a single expression.
            return this.CombineExpressions(linqExpressions);
        }

        public virtual Expression ParseNextToken()
        {
            // An unregistered token kind aborts the parse with that token's span in the exception.
            if (!this.parsers.TryGetValue(this.LookaheadFirst.Token, out Func<Expression> parser))
            {
                throw NewDslParserException($"Could not find parser for {this.LookaheadFirst.Token}.", this.LookaheadFirst);
            }

            return parser();
        }

        /// <summary>
        /// The base version ignores the flag and dispatches as usual. Overrides may use it.
        /// </summary>
        public virtual Expression ParseNextToken(bool useValueForOlapElement)
        {
            return this.ParseNextToken();
        }

        public virtual Expression ParseFunctionParameterToken(DslToken<T> functionToken, string parameterName)
        {
            // Captured before parsing, because parsing moves the lookahead and the error needs the
            // parameter's own position.
            DslToken<T> parameterToken = this.LookaheadFirst;
            Expression linqExpression = this.ParseNextToken();

            // A null result means the parameter produced no expression, so the function is
            // reported as missing that argument.
            if (linqExpression == null)
            {
                throw NewDslParserException($"Expected to find parameter '{parameterName}' for the function '{functionToken.Token.GetDisplayName()}' at position {parameterToken.StartIndex + 1}.", parameterToken);
            }

            return linqExpression;
        }

        /// <summary>
        /// Shifts the second slot into the first and refills the second from the stack, or with a
        /// fresh terminator token when the stack is empty. It then skips whitespace. Padding
        /// terminators have StartIndex 0, so errors raised at end of input report position 1.
        /// </summary>
        public DslToken<T> DiscardToken()
        {
            DslToken<T> discardedToken = this.LookaheadFirst;

            this.LookaheadFirst = this.LookaheadSecond;

            if (this.tokenStack.Any())
            {
                this.LookaheadSecond = this.tokenStack.Pop();
            }
            else
            {
                this.LookaheadSecond = new DslToken<T>(this.sequenceTerminator);
            }

            this.DiscardWhitespace();

            return discardedToken;
        }

        /// <summary>
        /// Discards only when the kind matches, otherwise throws. The addedByParserArtificially
        /// flag switches the message to name the text actually found rather than the expected
        /// token.
        /// </summary>
        public DslToken<T> DiscardToken(T expectedToken, bool addedByParserArtificially = false)
        {
            T t = this.LookaheadFirst.Token;
            if (t.Equals(expectedToken))
            {
                return this.DiscardToken();
            }

            string message;
            if (addedByParserArtificially)
            {
                message = $"Found unexpected term '{this.LookaheadFirst.Value}' at position {this.LookaheadFirst.StartIndex + 1}.";
            }
            else
            {
                message = $"Expected to find '{expectedToken.GetDisplayName()}' at position {this.LookaheadFirst.StartIndex + 1} but found '{this.LookaheadFirst.Token.GetDisplayName()}' instead.";
            }

            throw NewDslParserException(message, this.LookaheadFirst);
        }

        /// <summary>
        /// Used right after a function-name token. The error points at the found token but quotes
        /// the function's own position.
        /// </summary>
        public DslToken<T> DiscardOpenParenthesisToken(T openParenthesisToken, DslToken<T> functionToken)
        {
            if (this.LookaheadFirst.Token.Equals(openParenthesisToken))
            {
                return this.DiscardToken();
            }

            throw NewDslParserException($"Expected an open parenthesis to follow the function name '{functionToken.Token.GetDisplayName()}' at position {functionToken.StartIndex + 1} but found '{this.LookaheadFirst.Token.GetDisplayName()}' instead.", this.LookaheadFirst);
        }

        public DslToken<T> DiscardCloseParenthesisToken(T closeParenthesisToken, DslToken<T> functionToken, bool addedByParserArtificially = false)
        {
            T discardedToken = this.LookaheadFirst.Token;
            if
            (
                discardedToken.Equals(closeParenthesisToken)
            )
            {
                return this.DiscardToken();
            }

            // For an operator the close parenthesis ends its operand list, so its absence is
            // reported as a missing right operand at the operator's position.
            if(functionToken.IsOperator)
            {
                throw NewDslParserException($"The {functionToken.Token.GetDisplayName()} operator '{functionToken.Value}' at position {functionToken.StartIndex + 1} is missing a right operand.", functionToken);
            }

            string message;
            if (addedByParserArtificially)
            {
                message = $"Found unexpected term '{this.LookaheadFirst.Value}' at position {this.LookaheadFirst.StartIndex + 1}.";
            }
            else
            {
                message = $"Expected a close parenthesis for function '{functionToken.Token.GetDisplayName()}' at position {this.LookaheadFirst.StartIndex + 1} but found '{this.LookaheadFirst.Token.GetDisplayName()}' instead.";
            }

            throw NewDslParserException(message, this.LookaheadFirst);
        }

        public DslToken<T> DiscardCommaToken(T commaToken, DslToken<T> functionToken, string parameterName, bool addedByParserArtificially = false)
        {
            T discardedToken = this.LookaheadFirst.Token;
            if
            (
                discardedToken.Equals(commaToken)
            )
            {
                return this.DiscardToken();
            }

            // For an operator the comma separates its two operands, so a missing comma is reported
            // as a missing left operand.
            if (functionToken.IsOperator)
            {
                throw NewDslParserException($"The {functionToken.Token.GetDisplayName()} operator '{functionToken.Value}' at position {functionToken.StartIndex + 1} is missing a left operand.", functionToken);
            }

            string message;
            if (addedByParserArtificially)
            {
                message = $"Found unexpected term '{this.LookaheadFirst.Value}' at position {this.LookaheadFirst.StartIndex + 1}.";
            }
            else
            {
                message = $"Expected a comma to follow the '{parameterName}' parameter of the function '{functionToken.Token.GetDisplayName()}' at position {this.LookaheadFirst.StartIndex + 1} but found '{this.LookaheadFirst.Token.GetDisplayName()}' instead.";
            }

            throw NewDslParserException(message, this.LookaheadFirst);
        }

        public void DiscardWhitespace()
        {
            this.DiscardWhitespace(this.whitespaceToken);
        }
        
        /// <summary>
        /// The start token is kept only so coercion errors can report where the operand began.
        /// </summary>
        public Expression ParseNextTokenToDslString()
        {
            DslToken<T> parameterToken = this.LookaheadFirst;

            Expression linqExpression = this.ParseNextToken();

            return this.ExpressionToDslString(linqExpression, parameterToken);
        }

        public Expression ParseNextTokenToDslString(DslToken<T> functionToken, string parameterName)
        {
            DslToken<T> parameterToken = this.LookaheadFirst;

            Expression linqExpression = this.ParseFunctionParameterToken(functionToken, parameterName);

            return this.ExpressionToDslString(linqExpression, parameterToken);
        }

        /// <summary>
        /// Without a function context, a failed conversion produces the generic could-not-convert
        /// message.
        /// </summary>
        public Expression ParseNextTokenToDslDateTime()
        {
            DslToken<T> parameterToken = this.LookaheadFirst;
            Expression linqExpression = this.ParseNextToken();

            return this.ExpressionToDslDateTime(linqExpression, null, parameterToken, null);
        }

        public Expression ParseNextTokenToDslDateTime(DslToken<T> functionToken, string parameterName)
        {
            DslToken<T> parameterToken = this.LookaheadFirst;

            Expression linqExpression = this.ParseFunctionParameterToken(functionToken, parameterName);

            return this.ExpressionToDslDateTime(linqExpression, functionToken, parameterToken, parameterName);
        }

        public Expression ParseNextTokenToDslBoolean()
        {
            DslToken<T> parameterToken = this.LookaheadFirst;

            Expression linqExpression = this.ParseNextToken();

            return this.ExpressionToDslBoolean(linqExpression, null, parameterToken, null);
        }

        public Expression ParseNextTokenToDslBoolean(DslToken<T> functionToken, string parameterName)
        {
            DslToken<T> parameterToken = this.LookaheadFirst;

            Expression linqExpression = this.ParseFunctionParameterToken(functionToken, parameterName);

            return this.ExpressionToDslBoolean(linqExpression, functionToken, parameterToken, parameterName);
        }

        /// <summary>
        /// With nullOnError a non-numeric operand yields null instead of an exception.
        /// </summary>
        public Expression ParseNextTokenToDslDecimal(bool nullOnError = false)
        {
            DslToken<T> parameterToken = this.LookaheadFirst;

            Expression linqExpression = this.ParseNextToken();

            return this.ExpressionToDslDecimal(linqExpression, null, parameterToken, null, nullOnError);
        }

        public Expression ParseNextTokenToDslDecimal(DslToken<T> functionToken, string parameterName, bool nullOnError = false)
        {
            DslToken<T> parameterToken = this.LookaheadFirst;

            Expression linqExpression = this.ParseFunctionParameterToken(functionToken, parameterName);

            return this.ExpressionToDslDecimal(linqExpression, functionToken, parameterToken, parameterName, nullOnError);
        }

        /// <summary>
        /// Parses a comma-separated list up to and including the close parenthesis, coercing each
        /// item to DslDecimal. For example, after "(" the tokens 1 , 2 ) give two expressions,
        /// while ")" alone gives an empty list.
        /// </summary>
        public IEnumerable<Expression> ParseArgumentsToDslDecimal(DslToken<T> functionToken, string parameterName, T commaToken, T closeParenthesisToken, bool nullOnError = false )
        {
            return this.ParseArguments(() => ParseNextTokenToDslDecimal(functionToken, parameterName, nullOnError), functionToken, commaToken, closeParenthesisToken);
        }

        public IEnumerable<Expression> ParseArgumentsToDslString(DslToken<T> functionToken, string parameterName, T commaToken, T closeParenthesisToken)
        {
            return this.ParseArguments(() => ParseNextTokenToDslString(functionToken, parameterName), functionToken, commaToken, closeParenthesisToken);
        }

        public IEnumerable<Expression> ParseArgumentsToDslBoolean(DslToken<T> functionToken, string parameterName, T commaToken, T closeParenthesisToken)
        {
            return this.ParseArguments(() => ParseNextTokenToDslBoolean(functionToken, parameterName), functionToken, commaToken, closeParenthesisToken);
        }

        /// <summary>
        /// A null token gives an exception with zero indexes and no token name or value.
        /// </summary>
        public static DslParserException NewDslParserException(string message, DslToken<T> token, Exception inner = null)
        {
            DslParserException parserException;
            if (token != null)
            {
                parserException = new DslParserException(message, inner) { StartIndex = token.StartIndex, EndIndex = token.EndIndex, TokenName = token.Token.GetValueAsText(), TokenValue = token.Value };
            }
            else
            {
                parserException = new DslParserException(message, inner) ;
            }
            return parserException;
        }

        /// <summary>
        /// Every top-level expression is turned into a string through object.ToString. Two
        /// expressions A and B become string.Concat(new[] { A.ToString(), B.ToString() }), and a
        /// single one becomes A.ToString(). An empty list returns null, which Compile then reports
        /// as a parse failure.
        /// </summary>
        protected virtual Expression CombineExpressions(List<Expression> linqExpressions)
        {
            Expression combinedExpression = null;
            if (linqExpressions.Any())
            {
                if (linqExpressions.Count > 1)
                {
                    // Need to convert the expressions to strings and combine together.
                    MethodCallExpression[] linqExpressionStrings = linqExpressions.Select(e => Expression.Call(e, objectToStringMethod)).ToArray();
                    NewArrayExpression parameters = Expression.NewArrayInit(typeof(string), linqExpressionStrings);

                    combinedExpression = Expression.Call(typeof(string).GetMethod("Concat", new Type[] { typeof(string[]) }), parameters);
                }
                else
                {
                    combinedExpression = Expression.Call(linqExpressions.First(), objectToStringMethod);
                }
            }

            this.ResultType = combinedExpression?.Type;

            return combinedExpression;
        }

        /// <summary>
        /// Null passes through, and so do DslString expressions. Values of System.Collections or
        /// System.Linq.Enumerable types are refused because a list needs an explicit text function.
        /// string and Variant are wrapped with DslString constructors, other DSL types call
        /// ToDslString, and anything else goes through DslString(object).
        /// </summary>
        private Expression ExpressionToDslString(Expression linqExpression, DslToken<T> parameterToken)
        {
            Expression result;
            if (linqExpression == null || linqExpression.Type == typeof(DslString))
            {
                result = linqExpression;
            }
            else
            {
                string linqExpressionTypeName = linqExpression.Type.FullName;
                if (linqExpressionTypeName.StartsWith("System.Collections") || linqExpressionTypeName.StartsWith("System.Linq.Enumerable"))
                {
                    throw NewDslParserException("Select a text function to describe how to display the list of items.", parameterToken);
                }

                if (linqExpression.Type == typeof(string))
                {
                    result = Expression.New(dslStringStringConstructor, linqExpression);
                }
                else if (linqExpression.Type == typeof(Variant))
                {
                    result = Expression.New(dslStringVariantConstructor, linqExpression);
                }
                else if (typeof(IDslDataType).IsAssignableFrom(linqExpression.Type))
                {
                    result = Expression.Call(linqExpression, dslDataTypeToDslStringMethod);
                }
                else
                {
                    result = Expression.New(dslStringObjectConstructor, linqExpression);
                }
            }
            return result;
        }

        /// <summary>
        /// Only DslDateTime passes as is, and Variant is wrapped in DslDateTime. Any other type
        /// throws, with the message chosen by context: operator operand, named function parameter,
        /// or bare term.
        /// </summary>
        private Expression ExpressionToDslDateTime(Expression linqExpression, DslToken<T> functionToken, DslToken<T> parameterToken, string parameterName)
        {
            Expression result;
            if (linqExpression == null || linqExpression.Type == typeof(DslDateTime))
            {
                result = linqExpression;
            }
            else if (linqExpression.Type == typeof(Variant))
            {
                result = Expression.New(dslDateTimeVariantConstructor, linqExpression);
            }
            else
            {
                string linqExpressionTypeName = DslDataTypeHelper.DisplayName(linqExpression.Type);
                if (functionToken != null)
                {
                    if (functionToken.IsOperator)
                    {
                        throw NewDslParserException($"The {parameterName} of the {functionToken.Token.GetDisplayName()} operator '{functionToken.Value}' at position {functionToken.StartIndex + 1} needs to be a date, not a {linqExpressionTypeName}.", functionToken);
                    }
                    else
                    {
                        throw NewDslParserException($"The parameter '{parameterName}' of function '{functionToken.Token.GetDisplayName()}' at position {parameterToken.StartIndex + 1} needs to be a date, not a {linqExpressionTypeName}.", parameterToken);
                    }
                }
                else
                {
                    throw NewDslParserException($"Could not convert the term '{parameterToken.Token.GetDisplayName()}' at position {parameterToken.StartIndex + 1} from '{linqExpressionTypeName}' to a date.", parameterToken);
                }
            }
            return result;
        }

        /// <summary>
        /// DslBoolean passes through, and DslDecimal and Variant are wrapped with DslBoolean
        /// constructors. Every other type is refused with a context-specific message.
        /// </summary>
        private Expression ExpressionToDslBoolean(Expression linqExpression, DslToken<T> functionToken, DslToken<T> parameterToken, string parameterName)
        {
            Expression result = null;
            bool linqExpressionIsNotDslBoolean = false;
            Exception convertException = null;
            Type linqExpressionType = null;

            if (linqExpression == null || linqExpression.Type == typeof(DslBoolean))
            {
                result = linqExpression;
            }
            else if (linqExpression.Type == typeof(DslDecimal))
            {
                result = Expression.New(dslBooleanDslDecimalConstructor, linqExpression);
            }
            else if (linqExpression.Type == typeof(Variant))
            {
                result = Expression.New(dslBooleanVariantConstructor, linqExpression);
            }
            else
            {
                linqExpressionIsNotDslBoolean = true;
                linqExpressionType = linqExpression.Type;
            }

            if (linqExpressionIsNotDslBoolean)
            {
                string linqExpressionTypeName = DslDataTypeHelper.DisplayName(linqExpressionType);
                if (functionToken != null)
                {
                    if (functionToken.IsOperator)
                    {
                        throw NewDslParserException($"The {parameterName} of the {functionToken.Token.GetDisplayName()} operator '{functionToken.Value}' at position {functionToken.StartIndex + 1} needs to be a logical value, not a {linqExpressionTypeName}.", functionToken, convertException);
                    }
                    else
                    {
                        throw NewDslParserException($"The parameter '{parameterName}' of function '{functionToken.Token.GetDisplayName()}' at position {parameterToken.StartIndex + 1} needs to be a logical value, not a {linqExpressionTypeName}.", parameterToken, convertException);
                    }
                }
                else
                {
                    throw NewDslParserException($"Could not convert the term '{parameterToken.Token.GetDisplayName()}' at position {parameterToken.StartIndex + 1} from '{linqExpressionTypeName}' to a logical value.", parameterToken, convertException);
                }
            }
            return result;
        }
        
        /// <summary>
        /// DslDecimal passes through and Variant is wrapped. Any other type throws unless
        /// nullOnError is set, in which case null is returned and the caller must handle it.
        /// ParseArguments, for instance, stores such nulls in its list.
        /// </summary>
        private Expression ExpressionToDslDecimal(Expression linqExpression, DslToken<T> functionToken, DslToken<T> parameterToken, string parameterName, bool nullOnError)
        {
            Expression result = null;
            bool linqExpressionIsNotDslDecimal = false;
            Exception convertException = null;
            Type linqExpressionType = null;

            if (linqExpression == null || linqExpression.Type == typeof(DslDecimal))
            {
                result = linqExpression;
            }
            else if (linqExpression.Type == typeof(Variant))
            {
                result = Expression.New(dslDecimalVariantConstructor, linqExpression);
            }
            else
            {
                linqExpressionIsNotDslDecimal = true;
                linqExpressionType = linqExpression.Type;
            }

            if (linqExpressionIsNotDslDecimal && !nullOnError)
            {
                string linqExpressionTypeName = DslDataTypeHelper.DisplayName(linqExpressionType);
                if (functionToken != null)
                {
                    if (functionToken.IsOperator)
                    {
                        throw NewDslParserException($"The {parameterName} of the {functionToken.Token.GetDisplayName()} operator '{functionToken.Value}' at position {functionToken.StartIndex + 1} needs to be a number, not a {linqExpressionTypeName}.", functionToken, convertException);
                    }
                    else
                    {
                        throw NewDslParserException($"The parameter '{parameterName}' of function '{functionToken.Token.GetDisplayName()}' at position {parameterToken.StartIndex + 1} needs to be a number, not a {linqExpressionTypeName}.", parameterToken, convertException);
                    }
                }
                else
                {
                    throw NewDslParserException($"Could not convert the term '{parameterToken.Token.GetDisplayName()}' at position {parameterToken.StartIndex + 1} from '{linqExpressionTypeName}' to a number.", parameterToken, convertException);
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a constant DslString from the current token's text and consumes the token.
        /// </summary>
        protected Expression StringConstantParser()
        {            
            // Strips the surrounding quotes and turns each doubled quote into one: "a""b" becomes
            // a"b. Only one leading and one trailing quote are removed.
            string text = this.LookaheadFirst.Value;
            if (text.StartsWith("\""))
            {
                text = text.Substring(1);
            }
            if (text.EndsWith("\""))
            {
                text = text.Substring(0, text.Length - 1);
            }
            Expression linqExpression = Expression.Constant(new DslString(text.Replace("\"\"", "\"")));
            this.DiscardToken();

            return linqExpression;
        }

        protected Expression DecimalConstantParser()
        {
            Expression linqExpression;

            // Number tokens are written with a dot whatever the culture, so they are read with the
            // invariant culture.
            if (decimal.TryParse(this.LookaheadFirst.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal value))
            {
                linqExpression = Expression.Constant(new DslDecimal(value));
                this.DiscardToken();
            }
            else
            {
                throw NewDslParserException($"Unable to interpret term at position {this.LookaheadFirst.StartIndex + 1} as a decimal number: '{this.LookaheadFirst.Value}'", this.LookaheadFirst);
            }

            return linqExpression;
        }

        /// <summary>
        /// Returning null keeps the token out of the top-level expression list in Parse.
        /// </summary>
        protected Expression DiscardTokenParser() // mostly unnecessary whitespace tokens
        {
            this.DiscardToken();
            return null;
        }

        /// <summary>
        /// Repeats the slot shift used by DiscardToken, without recursion, until the first slot
        /// holds a non-whitespace token. Terminator padding guarantees the loop ends after the
        /// input runs out.
        /// </summary>
        private void DiscardWhitespace(T whitespaceToken)
        {
            while (this.LookaheadFirst.Token.Equals(whitespaceToken))
            {
                this.LookaheadFirst = this.LookaheadSecond;
                if (this.tokenStack.Any())
                {
                    this.LookaheadSecond = this.tokenStack.Pop();
                }
                else
                {
                    this.LookaheadSecond = new DslToken<T>(this.sequenceTerminator);
                }
            }
        }

        /// <summary>
        /// Expects the open parenthesis to be consumed already. For a b ) the first argument is
        /// parsed, then b is seen where a comma or close parenthesis should be, and
        /// DiscardCloseParenthesisToken throws.
        /// </summary>
        private List<Expression> ParseArguments(Func<Expression> parseFunc, DslToken<T> functionToken, T commaToken, T closeParenthesisToken)
        {
            List<Expression> expressions = new List<Expression>();

            // An immediate close parenthesis means zero arguments, so parseFunc is never called.
            bool canParse = !this.LookaheadFirst.Token.Equals(closeParenthesisToken);

            while (canParse)
            {
                Expression linqExpression = parseFunc();

                expressions.Add(linqExpression);

                // A comma after an argument means another argument follows. Anything else ends the
                // list and must be the close parenthesis.
                canParse = this.LookaheadFirst.Token.Equals(commaToken);
                if (canParse)
                {
                    this.DiscardToken(); // Discard comma.
                }
            }

            this.DiscardCloseParenthesisToken(closeParenthesisToken, functionToken);            

            return expressions;
        }
    }
}
