/*
 * Trim function parser. It supplies only the parameterless DslString.Trim instance method to the
 * DslStringMethodTokenParser base through the DslStringMethod override.
 */
using QuasaRia.Core.DSLs.DataTypes;
using System;
using System.Reflection;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.String
{
    public class TrimTokenParser<T> : DslStringMethodTokenParser<T> where T : Enum
    {
        public TrimTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken) : base(
            openParenthesisToken, closeParenthesisToken, commaToken)
        {
        }

        protected override MethodInfo DslStringMethod => dslStringTrimMethod;

        /// <summary>
        /// Type.EmptyTypes picks the overload with no parameters.
        /// </summary>
        private static readonly MethodInfo dslStringTrimMethod = typeof(DslString)
            .GetMethod(nameof(DslString.Trim), Type.EmptyTypes);
    }
}
