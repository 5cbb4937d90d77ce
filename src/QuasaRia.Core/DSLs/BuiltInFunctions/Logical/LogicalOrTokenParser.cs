/*
 * Supplies the static DslBoolean.LogicalOr method to the shared boolean-list parser base, so this
 * function differs from its siblings only in which method is called.
 */
using System;
using System.Reflection;
using QuasaRia.Core.DSLs.DataTypes;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.Logical
{
    public class LogicalOrTokenParser<T> : LogicalConjunctionTokenParser<T> where T : Enum
    {
        /// <summary>
        /// A public static lookup with a single DslBoolean[] parameter picks the overload that
        /// accepts all arguments as one array.
        /// </summary>
        private static readonly MethodInfo dslBooleanLogicalConjunctionArrayMethod = typeof(DslBoolean).GetMethod(
            nameof(DslBoolean.LogicalOr),
            BindingFlags.Public | BindingFlags.Static,
            null,
            new[] { typeof(DslBoolean[]) },
            null
        );

        protected override MethodInfo DslBooleanLogicalConjunctionArrayMethod => dslBooleanLogicalConjunctionArrayMethod;

        public LogicalOrTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken) : base(
            openParenthesisToken, closeParenthesisToken, commaToken)
        {
        }
    }
}
