/*
 * Parses a function with exactly one boolean argument in parentheses and returns a call to the
 * parameterless LogicalNot instance method on that argument.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using QuasaRia.Core.DSLs.DataTypes;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.Logical
{
    public class LogicalNotTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string ExpressionParameterName = "expression";
        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;

        /// <summary>
        /// Type.EmptyTypes selects the overload without parameters, which matches the
        /// Expression.Call below because that call passes no arguments.
        /// </summary>
        private static readonly MethodInfo dslBooleanLogicalNotMethod =
            typeof(DslBoolean).GetMethod(nameof(DslBoolean.LogicalNot), Type.EmptyTypes);

        public LogicalNotTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
        }

        public Expression Parse(DslParser<T> parser)
        {
            var functionNameToken = parser.DiscardToken();
            parser.DiscardOpenParenthesisToken(openParenthesisToken, functionNameToken);
            // The argument must yield a DslBoolean expression, since the LogicalNot method looked
            // up above is declared on that type.
            var expression = parser.ParseNextTokenToDslBoolean(functionNameToken, ExpressionParameterName);
            parser.DiscardCloseParenthesisToken(closeParenthesisToken, functionNameToken);
            return Expression.Call(expression, dslBooleanLogicalNotMethod);
        }
    }
}
