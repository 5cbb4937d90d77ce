/*
 * Unicode function parser. It supplies only the parameterless DslString.Unicode instance method to
 * the DslStringMethodTokenParser base through the DslStringMethod override.
 */
using QuasaRia.Core.DSLs.DataTypes;
using System;
using System.Reflection;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.String
{
    public class UnicodeTokenParser<T> : DslStringMethodTokenParser<T> where T : Enum
    {
        public UnicodeTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken) : base(
            openParenthesisToken, closeParenthesisToken, commaToken)
        {
        }

        protected override MethodInfo DslStringMethod => dslStringUnicodeMethod;

        /// <summary>
        /// Type.EmptyTypes picks the overload with no parameters.
        /// </summary>
        private static readonly MethodInfo dslStringUnicodeMethod = typeof(DslString)
            .GetMethod(nameof(DslString.Unicode), Type.EmptyTypes);
    }
}
