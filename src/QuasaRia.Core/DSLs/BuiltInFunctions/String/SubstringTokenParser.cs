/*
 * Reuses MidTokenParser's parsing of text, startIndex and an optional length. It overrides
 * DslStringMethod so that the instance method DslString.Substring taking (DslDecimal, DslDecimal)
 * is called instead of Mid.
 */
using QuasaRia.Core.DSLs.DataTypes;
using System;
using System.Reflection;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.String
{
    public class SubstringTokenParser<T> : MidTokenParser<T> where T : Enum
    {
        public SubstringTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken) : base(
            openParenthesisToken, closeParenthesisToken, commaToken)
        {
        }

        /// <summary>
        /// Must keep the (DslDecimal, DslDecimal) instance signature that the base class's call
        /// expects.
        /// </summary>
        private static readonly MethodInfo dslStringSubstringMethod = typeof(DslString)
            .GetMethod(nameof(DslString.Substring),
                new Type[]
                {
                    typeof(DslDecimal),
                    typeof(DslDecimal)
                });

        protected override MethodInfo DslStringMethod => dslStringSubstringMethod;
    }
}
