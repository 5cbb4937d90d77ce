/*
 * Supplies the floor method to the shared floor/ceiling parser; only the choice of method differs
 * from ceiling.
 */
using System;
using System.Reflection;
using QuasaRia.Core.DSLs.DataTypes;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.Numeric
{
    public class FloorTokenParser<T> : FloorCeilingTokenParser<T> where T : Enum
    {
        /// <summary>
        /// Resolved as an instance method with one DslDecimal parameter, the significance.
        /// </summary>
        private static readonly MethodInfo dslDecimalFloorMethod = typeof(DslDecimal).GetMethod(nameof(DslDecimal.Floor), new Type[] { typeof(DslDecimal) });

        public FloorTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken) :
            base(openParenthesisToken, closeParenthesisToken, commaToken)
        { }

        protected override MethodInfo DslDecimalMethod => dslDecimalFloorMethod;
    }
}
