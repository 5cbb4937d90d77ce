/*
 * Lowercase function parser. It supplies only the parameterless DslString.Lower instance method to
 * the DslStringMethodTokenParser base through the DslStringMethod override.
 */
using QuasaRia.Core.DSLs.DataTypes;
using System;
using System.Reflection;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.String
{
    public class LowerTokenParser<T> : DslStringMethodTokenParser<T> where T : Enum
    {
        public LowerTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken) : base(
            openParenthesisToken, closeParenthesisToken, commaToken)
        {
        }

        protected override MethodInfo DslStringMethod => dslStringLowerMethod;

        /// <summary>
        /// Type.EmptyTypes picks the overload with no parameters.
        /// </summary>
        private static readonly MethodInfo dslStringLowerMethod = typeof(DslString)
            .GetMethod(nameof(DslString.Lower), Type.EmptyTypes);
    }
}
