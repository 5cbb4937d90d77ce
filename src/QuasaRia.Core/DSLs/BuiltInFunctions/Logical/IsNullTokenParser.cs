/*
 * Parses a one-argument null test into a call to the static IsNull helper. The parameter is first
 * boxed to object so that values of any type can be passed. Tokens are consumed in order: function
 * name, open parenthesis, the parameter, close parenthesis.
 */
using QuasaRia.Core.DSLs.DataTypes;
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.Logical
{
    public class IsNullTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string ExpressionParameterName = "expression";
        private static readonly MethodInfo isNullMethod = typeof(IsNullTokenParser<T>).GetMethod(nameof(IsNull), BindingFlags.NonPublic | BindingFlags.Static, null,
            new[] { typeof(object) }, null);

        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;

        public IsNullTokenParser(T openParenthesisToken, T closeParenthesisToken, T _)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
        }

        public Expression Parse(DslParser<T> parser)
        {
            var functionNameToken = parser.DiscardToken();

            parser.DiscardOpenParenthesisToken(openParenthesisToken, functionNameToken);
            var expression = Expression.Convert(parser.ParseFunctionParameterToken(functionNameToken, ExpressionParameterName), typeof(object));
            var methodCall = Expression.Call(isNullMethod, expression);
            parser.DiscardCloseParenthesisToken(closeParenthesisToken, functionNameToken);

            return methodCall;
        }

        /// <summary>
        /// Null, or a DSL value with no value, gives True, and a DSL value carrying an error
        /// returns that error inside the DslBoolean. Everything else gives False, including an
        /// empty or whitespace string; this is where it differs from the blank test.
        /// </summary>
        private static DslBoolean IsNull(object obj)
        {
            if (obj == null)
                return DslBoolean.True;

            if (obj is IDslDataType dslDataType)
            {
                if (dslDataType.HasError)
                    return new DslBoolean(dslDataType.Error);
                else if (!dslDataType.HasValue)
                    return DslBoolean.True;
            }

            return DslBoolean.False;
        }
    }
}
