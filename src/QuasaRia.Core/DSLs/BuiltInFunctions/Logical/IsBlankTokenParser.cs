/*
 * Parses a one-argument blank test into a call to a static helper that decides at evaluation time
 * whether its argument counts as blank. Parse consumes the function name, the open parenthesis,
 * one parameter and the close parenthesis, in that order. It boxes the parameter to object so that
 * a result of any type can reach the helper.
 */
using QuasaRia.Core.DSLs.DataTypes;
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.Logical
{
    public class IsBlankTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string ExpressionParameterName = "expression";
        /// <summary>
        /// Looked up once per closed generic type by an exact signature of one object parameter. If
        /// IsBlank's signature stops matching, this field is null and Expression.Call fails.
        /// </summary>
        private static readonly MethodInfo isBlankMethod = typeof(IsBlankTokenParser<T>).GetMethod(nameof(IsBlank), BindingFlags.NonPublic | BindingFlags.Static, null,
            new[] { typeof(object) }, null);

        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;

        public IsBlankTokenParser(T openParenthesisToken, T closeParenthesisToken, T _)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
        }

        public Expression Parse(DslParser<T> parser)
        {
            var functionNameToken = parser.DiscardToken();

            parser.DiscardOpenParenthesisToken(openParenthesisToken, functionNameToken);
            var expression = Expression.Convert(parser.ParseFunctionParameterToken(functionNameToken, ExpressionParameterName), typeof(object));
            var methodCall = Expression.Call(isBlankMethod, expression);
            parser.DiscardCloseParenthesisToken(closeParenthesisToken, functionNameToken);

            return methodCall;
        }

        /// <summary>
        /// Null, or a DSL value with no value, is blank. A DSL value carrying an error passes that
        /// error on inside the returned DslBoolean. A string, raw or wrapped in DslString, is blank
        /// when empty or whitespace, so "  " gives True. Any other value, such as a DslDecimal
        /// holding 5, gives False.
        /// </summary>
        private static DslBoolean IsBlank(object obj)
        {
            if (obj == null)
                return DslBoolean.True;

            if (obj is IDslDataType dslDataType)
            {
                if (dslDataType.HasError)
                    return new DslBoolean(dslDataType.Error);
                else if (dslDataType.HasValue)
                    return obj is DslString dslString ? new DslBoolean(string.IsNullOrWhiteSpace(dslString.Value)) : DslBoolean.False;
                else
                    return DslBoolean.True;
            }
            else if (obj is string s)
                return new DslBoolean(string.IsNullOrWhiteSpace(s));
            else
                return DslBoolean.False;
        }
    }
}
