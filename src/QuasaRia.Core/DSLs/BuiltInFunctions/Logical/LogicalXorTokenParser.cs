/*
 * Plugs the static DslBoolean.LogicalXor method into the base parser for boolean-list functions;
 * this class declares no parsing of its own.
 */
using System;
using System.Reflection;
using QuasaRia.Core.DSLs.DataTypes;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.Logical
{
    public class LogicalXorTokenParser<T> : LogicalConjunctionTokenParser<T> where T : Enum
    {
        /// <summary>
        /// Matched by exact parameter types, so only an overload taking one DslBoolean[] qualifies;
        /// if none exists, the field is null.
        /// </summary>
        private static readonly MethodInfo dslBooleanLogicalConjunctionArrayMethod = typeof(DslBoolean).GetMethod(
            nameof(DslBoolean.LogicalXor),
            BindingFlags.Public | BindingFlags.Static,
            null,
            new[] { typeof(DslBoolean[]) },
            null
        );

        protected override MethodInfo DslBooleanLogicalConjunctionArrayMethod =>
            dslBooleanLogicalConjunctionArrayMethod;

        public LogicalXorTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken) : base(
            openParenthesisToken, closeParenthesisToken, commaToken)
        {
        }
    }
}
