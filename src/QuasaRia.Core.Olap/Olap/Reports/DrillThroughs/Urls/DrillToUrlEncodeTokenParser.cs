/*
 * Parses Encode(expr) into an expression tree that percent-escapes the argument's string value
 * with Uri.EscapeDataString. Parse consumes the keyword, the parentheses and exactly one argument
 * from the shared parser; the escaping runs only when the built expression is evaluated.
 */
#region

using System;
using System.Linq.Expressions;
using System.Reflection;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Tuples;

#endregion

namespace QuasaRia.Core.Olap.Reports.DrillThroughs.Urls
{
    /// <summary>
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DrillToUrlEncodeTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;

        /// <summary>
        /// Resolved once by reflection, picking the public static overload that takes a single
        /// string.
        /// </summary>
        private static readonly MethodInfo UriEscapeDataStringMethod = typeof(Uri).GetMethod("EscapeDataString",BindingFlags.Public | BindingFlags.Static, null,
                                                                                         new[] {typeof(String)},
                                                                                         null);

        /// <summary>
        /// </summary>
        public DrillToUrlEncodeTokenParser(T openParenthesisToken, T closeParenthesisToken)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
        }

        /// <summary>
        /// </summary>
        /// <param name="parser"></param>
        /// <returns></returns>
        public virtual Expression Parse(DslParser<T> parser)
        {
            // The first discard drops the Encode keyword itself; after it, parentheses are
            // required around the single argument.
            parser.DiscardToken();
            parser.DiscardToken(openParenthesisToken, false);

            Expression expr = parser.ParseNextToken();

            // Expression.Call needs a string-typed argument; with one, a value such as "a b"
            // becomes "a%20b" at evaluation time.
            var method = System.Linq.Expressions.Expression.Call(UriEscapeDataStringMethod, expr);

            parser.DiscardToken(closeParenthesisToken, false);
            return method;
        }
    }
}
