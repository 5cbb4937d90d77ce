/*
 * Parses a power function with exactly two numeric parameters, number then exponent. It compiles
 * to an instance call of DslDecimal.Power on the number, with the exponent as its argument. Unlike
 * the rounding functions, the second parameter is not optional: the comma is required, and a
 * missing one is reported against the number parameter.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using QuasaRia.Core.DSLs.DataTypes;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.Numeric
{
    public class PowerTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string NumberParameterName = "number";
        private const string ExponentParameterName = "exponent";
        /// <summary>
        /// The single DslDecimal parameter is the exponent; the number itself is the instance.
        /// </summary>
        private static readonly MethodInfo dslDecimalPowerMethod = typeof(DslDecimal).GetMethod(nameof(DslDecimal.Power), new Type[] { typeof(DslDecimal) });

        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;
        private readonly T commaToken;

        public PowerTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
            this.commaToken = commaToken;
        }

        public Expression Parse(DslParser<T> parser)
        {
            var functionNameToken = parser.DiscardToken();

            parser.DiscardOpenParenthesisToken(openParenthesisToken, functionNameToken);
            var number = parser.ParseNextTokenToDslDecimal(functionNameToken, NumberParameterName);
            parser.DiscardCommaToken(commaToken, functionNameToken, NumberParameterName);
            var exponent = parser.ParseNextTokenToDslDecimal(functionNameToken, ExponentParameterName);
            parser.DiscardCloseParenthesisToken(closeParenthesisToken, functionNameToken);

            return Expression.Call(number, dslDecimalPowerMethod, exponent);
        }
    }
}
