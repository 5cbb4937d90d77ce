/*
 * Uppercase function parser. It supplies only the parameterless DslString.Upper instance method to
 * the DslStringMethodTokenParser base through the DslStringMethod override.
 */
using QuasaRia.Core.DSLs.DataTypes;
using System;
using System.Reflection;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.String
{
    public class UpperTokenParser<T> : DslStringMethodTokenParser<T> where T : Enum
    {
        public UpperTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken) : base(
            openParenthesisToken, closeParenthesisToken, commaToken)
        {
        }

        protected override MethodInfo DslStringMethod => dslStringUpperMethod;

        /// <summary>
        /// Type.EmptyTypes picks the overload with no parameters.
        /// </summary>
        private static readonly MethodInfo dslStringUpperMethod = typeof(DslString)
            .GetMethod(nameof(DslString.Upper), Type.EmptyTypes);
    }
}
