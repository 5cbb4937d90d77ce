/*
 * Find variant of the shared find/search parser. It only supplies the static DslString.Find
 * overload taking (DslString, DslString, DslDecimal), which the base class calls with the parsed
 * arguments.
 */
using QuasaRia.Core.DSLs.DataTypes;
using System;
using System.Reflection;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.String
{
    public class FindTokenParser<T> : FindSearchTokenParser<T> where T : Enum
    {
        public FindTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken) : base(
            openParenthesisToken, closeParenthesisToken, commaToken)
        {
        }

        /// <summary>
        /// The explicit parameter types pick that exact overload.
        /// </summary>
        private static readonly MethodInfo dslStringFindMethod = typeof(DslString)
            .GetMethod(nameof(DslString.Find),
                new Type[]
                {
                    typeof(DslString),
                    typeof(DslString),
                    typeof(DslDecimal)
                });

        protected override MethodInfo DslStringMethod => dslStringFindMethod;
    }
}
