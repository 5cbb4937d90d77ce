/*
 * Supplies the ceiling method to the shared floor/ceiling parser, which handles the number, the
 * optional significance and the call.
 */
using System;
using System.Reflection;
using QuasaRia.Core.DSLs.DataTypes;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.Numeric
{
    public class CeilingTokenParser<T> : FloorCeilingTokenParser<T> where T : Enum
    {
        /// <summary>
        /// Must be an instance method taking one DslDecimal, because the base calls it on the
        /// number with the significance as its argument.
        /// </summary>
        private static readonly MethodInfo dslDecimalCeilingMethod = typeof(DslDecimal).GetMethod(nameof(DslDecimal.Ceiling), new Type[] { typeof(DslDecimal) });

        public CeilingTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken) :
            base(openParenthesisToken, closeParenthesisToken, commaToken)
        { }

        protected override MethodInfo DslDecimalMethod => dslDecimalCeilingMethod;
    }
}
