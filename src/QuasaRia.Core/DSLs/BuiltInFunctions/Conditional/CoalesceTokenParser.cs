/*
 * Builds the expression for a coalesce-style function over two or more arguments that all share
 * one IDslDataType type. Parse consumes the function token, the parenthesised comma-separated
 * arguments and the closing parenthesis, checking argument types as it goes. It then emits a call
 * to the private static Coalesce helper, which runs only when the built expression is evaluated.
 * Coalesce returns the first argument carrying an error, else the first with a non-empty value,
 * else a default-constructed instance of the shared type.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.DSLs.DataTypes;
using QuasaRia.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.Conditional
{
    public class CoalesceTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string ExpressionParameterName = "expression";

        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;
        private readonly T commaToken;

        public CoalesceTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
            this.commaToken = commaToken;
        }

        public Expression Parse(DslParser<T> parser)
        {
            // The function-name token is kept so that its display name and its position can be
            // used in every error message below.
            var token = parser.DiscardToken();

            var functionName = token.Token.GetDisplayName();

            parser.DiscardOpenParenthesisToken(openParenthesisToken, token);

            var args = new List<Expression>();

            // Null until the first argument is parsed. After that it holds the type every later
            // argument must match, so mixing a text and a number argument throws at the second
            // one.
            var argType = (Type)null;

            do
            {
                // A comma is expected only between arguments, so the first pass skips it. The loop
                // ends through the lookahead check below once no comma follows.
                if (args.Count > 0)
                {
                    parser.DiscardCommaToken(commaToken, token, ExpressionParameterName);
                }

                var arg = parser.ParseFunctionParameterToken(token, ExpressionParameterName);

                arg.RequiresNotNull(nameof(arg));

                args.Add(arg);

                if (argType != null && argType != arg.Type)
                {
                    var expectedTypeName = DslDataTypeHelper.DisplayName(argType);
                    var foundTypeName = DslDataTypeHelper.DisplayName(arg.Type);

                    throw DslParser<T>.NewDslParserException(
                        $"The {functionName} function at position {token.StartIndex + 1} requires its '{ExpressionParameterName}' parameters to be of the same type, but one is '{expectedTypeName}', another is '{foundTypeName}'.",
                        token);
                }
                else
                {
                    argType = arg.Type;

                    // Reached for the first argument and for each one that matches it. Coalesce
                    // reads HasError, HasValue and ToDslString from IDslDataType, so any other
                    // type is rejected here, at parse time.
                    if (!typeof(IDslDataType).IsAssignableFrom(argType))
                    {
                        throw DslParser<T>.NewDslParserException(
                            $"The {functionName} function at position {token.StartIndex + 1} has a '{ExpressionParameterName}' parameter of an unsupported type '{argType.FullName}'.",
                            token);
                    }

                    var lookahead = parser.LookaheadFirst.Token;

                    if (!lookahead.Equals(commaToken))
                    {
                        break;
                    }
                }
            } while (true);

            parser.DiscardCloseParenthesisToken(closeParenthesisToken, token);

            // The closing parenthesis is consumed before this count check, so a call with a single
            // argument, such as F(x), fails here rather than at the parenthesis.
            if (args.Count > 1)
            {
                var parameterType = typeof(IDslDataType);

                // Each argument is converted to IDslDataType so all of them fit one array matching
                // Coalesce's params parameter. Coalesce's object result is then converted back to
                // the shared argument type.
                var argsArray = args.Select(a => Expression.Convert(a, typeof(IDslDataType))).ToArray();

                var argsExpression = Expression.NewArrayInit(parameterType, argsArray);

                return Expression.Convert(
                    Expression.Call(coalesceMethod,
                        Expression.Constant(argType),
                        argsExpression), argType);
            }
            else
            {
                throw DslParser<T>.NewDslParserException($"The {functionName} function requires at least two '{ExpressionParameterName}' parameters.", token);
            }
        }

        private static object Coalesce(Type type, params IDslDataType[] args)
        {
            // Errors take priority over values: for arguments (5, error, 7) the error is returned,
            // even though the first argument already has a value.
            if (args.Any(a => a.HasError))
            {
                return args.First(a => a.HasError);
            }

            // An argument counts only if it has a value whose text form is non-empty, so an empty
            // text argument is skipped in the same way as a missing one.
            var result = args.FirstOrDefault(a => a.HasValue && !string.IsNullOrEmpty(a.ToDslString().Value));

            if (result == null)
            {
                // When no argument qualifies, Activator creates a new instance of the shared type.
                // That type therefore needs a public parameterless constructor.
                return Activator.CreateInstance(type);
            }

            return result;
        }

        /// <summary>
        /// Resolved once by reflection, by name among the non-public static methods, and passed to
        /// Expression.Call in Parse.
        /// </summary>
        private static readonly MethodInfo coalesceMethod = typeof(CoalesceTokenParser<T>).GetMethod(
            nameof(Coalesce), BindingFlags.Static | BindingFlags.NonPublic);
    }
}
