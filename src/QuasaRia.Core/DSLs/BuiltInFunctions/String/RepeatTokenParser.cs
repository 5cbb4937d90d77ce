/*
 * Parses a repeat function of text and repetitions, both required. It returns a static call of
 * DslString.Repeat with the text coerced to DslString and the count coerced to DslDecimal. The
 * arguments are read in source order, with the comma between them consumed explicitly.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.DSLs.DataTypes;
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.String
{
    public class RepeatTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string TextParameterName = "text";
        private const string RepetitionsParameterName = "repetitions";

        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;
        private readonly T commaToken;

        public RepeatTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
            this.commaToken = commaToken;
        }

        public Expression Parse(DslParser<T> parser)
        {
            var token = parser.DiscardToken();
            parser.DiscardOpenParenthesisToken(openParenthesisToken, token);

            var textExpression = parser.ParseNextTokenToDslString(token, TextParameterName);

            // The comma is reported against text, the argument just read.
            parser.DiscardCommaToken(commaToken, token, TextParameterName);

            var repetitionsExpression = parser.ParseNextTokenToDslDecimal(token, RepetitionsParameterName);

            parser.DiscardCloseParenthesisToken(closeParenthesisToken, token);

            // This is a static call rather than an instance call. The text is passed as the first
            // argument, matching the (DslString, DslDecimal) overload looked up below.
            return Expression.Call(dslStringRepeatMethod, textExpression, repetitionsExpression);
        }

        private static readonly MethodInfo dslStringRepeatMethod = typeof(DslString)
            .GetMethod(nameof(DslString.Repeat),
                new Type[]
                {
                    typeof(DslString),
                    typeof(DslDecimal)
                });
    }
}
