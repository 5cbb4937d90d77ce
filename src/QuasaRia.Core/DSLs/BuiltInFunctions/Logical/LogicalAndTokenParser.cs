/*
 * Supplies the AND combination to the shared conjunction parser. The base parses the argument
 * list, and this class only names the DslBoolean method that combines it.
 */
using System;
using System.Reflection;
using QuasaRia.Core.DSLs.DataTypes;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.Logical
{
    public class LogicalAndTokenParser<T> : LogicalConjunctionTokenParser<T> where T : Enum
    {
        /// <summary>
        /// Found by its string name with a single DslBoolean[] parameter; a mismatch leaves this
        /// null.
        /// </summary>
        private static readonly MethodInfo dslBooleanLogicalConjunctionArrayMethod = typeof(DslBoolean).GetMethod("LogicalAnd", BindingFlags.Public | BindingFlags.Static, null,
            new Type[] { typeof(DslBoolean[]) }, null);

        public LogicalAndTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken) :
            base(openParenthesisToken, closeParenthesisToken, commaToken) { }

        protected override MethodInfo DslBooleanLogicalConjunctionArrayMethod => dslBooleanLogicalConjunctionArrayMethod;
    }
}
