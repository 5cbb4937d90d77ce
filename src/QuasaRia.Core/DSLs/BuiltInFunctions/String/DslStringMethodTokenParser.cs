/*
 * Consumes the function name, an opening parenthesis, one text argument and a closing parenthesis
 * in that order. It then returns an instance call of the subclass's method on the parsed text, as
 * the Clean parser uses it.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.String
{
    /// <summary>
    /// Base class for functions that call a method on a single DSL string argument.
    /// </summary>
    public abstract class DslStringMethodTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string TextParameterName = "text";
        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;

        /// <summary>
        /// Must be a DslString instance method without parameters, because the call built in Parse
        /// passes no arguments.
        /// </summary>
        protected abstract MethodInfo DslStringMethod { get; }

        public DslStringMethodTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
        }

        public Expression Parse(DslParser<T> parser)
        {
            var functionNameToken = parser.DiscardToken();
            parser.DiscardOpenParenthesisToken(openParenthesisToken, functionNameToken);
            var dslString = parser.ParseNextTokenToDslString(functionNameToken, TextParameterName);
            parser.DiscardCloseParenthesisToken(closeParenthesisToken, functionNameToken);
            return Expression.Call(dslString, DslStringMethod);
        }
    }
}
