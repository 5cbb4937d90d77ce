/*
 * Names the parameterless DslString.Clean instance method for the shared one-text-argument parser,
 * which calls it on the parsed text.
 */
using System;
using System.Reflection;
using QuasaRia.Core.DSLs.DataTypes;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.String
{
    public class CleanTokenParser<T> : DslStringMethodTokenParser<T> where T : Enum
    {
        /// <summary>
        /// Type.EmptyTypes is required because the base calls this method with no arguments.
        /// </summary>
        private static readonly MethodInfo dslStringCleanMethod =
            typeof(DslString).GetMethod(nameof(DslString.Clean), Type.EmptyTypes);

        protected override MethodInfo DslStringMethod => dslStringCleanMethod;

        public CleanTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken) : base(openParenthesisToken,
            closeParenthesisToken, commaToken)
        {
        }
    }
}
