/*
 * Supplies the minimum reduction to the shared min/max parser. The base builds the argument array,
 * and this class only names the method that reduces it.
 */
using QuasaRia.Core.DSLs.DataTypes;
using System;
using System.Reflection;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.Numeric
{
    public class MinTokenParser<T> : MinMaxTokenParser<T> where T : Enum
    {
        /// <summary>
        /// Looked up as a public static method with a DslDecimal[] parameter.
        /// </summary>
        private static readonly MethodInfo dslDecimalMinArrayMethod = typeof(DslDecimal).GetMethod(nameof(DslDecimal.Min), BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(DslDecimal[]) }, null);

        public MinTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken) : base(openParenthesisToken, closeParenthesisToken, commaToken) { }

        protected override MethodInfo DslDecimalArrayMethod => dslDecimalMinArrayMethod;
    }
}
