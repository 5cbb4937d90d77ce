/*
 * Supplies the maximum reduction to the shared min/max parser, which parses the arguments and
 * passes them to this method as an array.
 */
using QuasaRia.Core.DSLs.DataTypes;
using System;
using System.Reflection;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.Numeric
{
    public class MaxTokenParser<T> : MinMaxTokenParser<T> where T : Enum
    {
        /// <summary>
        /// Must be public, static and take DslDecimal[].
        /// </summary>
        private static readonly MethodInfo dslDecimalMaxArrayMethod = typeof(DslDecimal).GetMethod(nameof(DslDecimal.Max), BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(DslDecimal[]) }, null);

        public MaxTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken) : base(openParenthesisToken, closeParenthesisToken, commaToken) { }

        protected override MethodInfo DslDecimalArrayMethod => dslDecimalMaxArrayMethod;
    }
}
