/*
 * Parses an error test whose single argument must be a DSL data type, and checks that type while
 * parsing. It compiles to a new DslBoolean built from the argument's HasError property. No helper
 * runs at evaluation time: the result is a property read wrapped in a constructor call. As a
 * result, an argument holding an error yields True rather than passing the error on.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.DSLs.DataTypes;
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.Logical
{
    public class IsErrorTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string ExpressionParameterName = "expression";
        private static readonly PropertyInfo iDslDataTypeHasErrorProperty = typeof(IDslDataType).GetProperty(nameof(IDslDataType.HasError));
        private static readonly ConstructorInfo dslBooleanBoolConstructor = typeof(DslBoolean).GetConstructor(new[] { typeof(bool) });

        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;

        public IsErrorTokenParser(T openParenthesisToken, T closeParenthesisToken, T _)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
        }

        public Expression Parse(DslParser<T> parser)
        {
            var functionNameToken = parser.DiscardToken();

            parser.DiscardOpenParenthesisToken(openParenthesisToken, functionNameToken);
            var expression = parser.ParseFunctionParameterToken(functionNameToken, ExpressionParameterName);
            Contract.RequiresNotNull(expression, "arg");

            Expression property;
            // The check uses the expression's static type, so a parameter typed as object or
            // string is rejected here with a parser exception. That happens before the close
            // parenthesis is consumed.
            if (typeof(IDslDataType).IsAssignableFrom(expression.Type))
            {
                property = Expression.Property(expression, iDslDataTypeHasErrorProperty);
                property = Expression.New(dslBooleanBoolConstructor, property);
            }
            else
                throw DslParser<T>.NewDslParserException($"The IsError function requires its parameter to be of type {nameof(IDslDataType)} but was given '{expression.Type.FullName}'.", functionNameToken);

            parser.DiscardCloseParenthesisToken(closeParenthesisToken, functionNameToken);

            return property;
        }
    }
}
