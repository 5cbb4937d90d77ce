/*
 * Parses an absolute-value call with one numeric parameter. It compiles to an instance call of the
 * parameterless Abs method on the parsed DslDecimal.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using QuasaRia.Core.DSLs.DataTypes;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.Numeric
{
    public class AbsTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string NumberParameterName = "number";
        /// <summary>
        /// Type.EmptyTypes selects the parameterless overload, which is invoked with the parsed
        /// number as its instance.
        /// </summary>
        private static readonly MethodInfo dslDecimalAbsMethod = typeof(DslDecimal).GetMethod(nameof(DslDecimal.Abs), Type.EmptyTypes);

        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;

        /// <summary>
        /// The comma token is accepted but not stored, since only one parameter is read.
        /// </summary>
        public AbsTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
        }

        public Expression Parse(DslParser<T> parser)
        {
            var functionNameToken = parser.DiscardToken();

            parser.DiscardOpenParenthesisToken(openParenthesisToken, functionNameToken);
            var number = parser.ParseNextTokenToDslDecimal(functionNameToken, NumberParameterName);
            parser.DiscardCloseParenthesisToken(closeParenthesisToken, functionNameToken);

            return Expression.Call(number, dslDecimalAbsMethod);
        }
    }
}
