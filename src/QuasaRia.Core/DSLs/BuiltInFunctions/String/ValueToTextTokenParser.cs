/*
 * Parses a two-argument text-formatting function and leaves the formatting until evaluation. The
 * value argument is parsed as any function parameter and boxed to object, and the format is parsed
 * as a DslString. The resulting expression calls the private static ToString helper below, which
 * turns errors, missing values and bad formats into DslString results.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using QuasaRia.Core.DSLs.DataTypes;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.String
{
    public class ValueToTextTokenParser<T> : ITokenParser<T> where T : Enum
    {
        private const string ValueParameterName = "value";
        private const string FormatParameterName = "format";

        private readonly T openParenthesisToken;
        private readonly T closeParenthesisToken;
        private readonly T commaToken;

        /// <summary>
        /// Reflection on the closed generic type finds the private static helper by its exact
        /// (object, DslString) signature.
        /// </summary>
        private static readonly MethodInfo toStringMethod = typeof(ValueToTextTokenParser<T>).GetMethod(
            "ToString",
            BindingFlags.NonPublic | BindingFlags.Static,
            null,
            new[] {typeof(object), typeof(DslString)},
            null
        );

        private static readonly MethodInfo dslStringToNumberMethod = typeof(DslString).GetMethod(
            nameof(DslString.ToDslDecimal),
            Type.EmptyTypes
        );

        public ValueToTextTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
            this.commaToken = commaToken;
        }

        public Expression Parse(DslParser<T> parser)
        {
            var functionNameToken = parser.DiscardToken();
            parser.DiscardOpenParenthesisToken(openParenthesisToken, functionNameToken);
            var value = parser.ParseFunctionParameterToken(functionNameToken, ValueParameterName);
            parser.DiscardCommaToken(commaToken, functionNameToken, ValueParameterName);
            var format = parser.ParseNextTokenToDslString(functionNameToken, FormatParameterName);
            parser.DiscardCloseParenthesisToken(closeParenthesisToken, functionNameToken);
            // Converting to object lets a value of any parsed type, including value types, reach
            // the helper's object parameter.
            return Expression.Call(toStringMethod, Expression.Convert(value, typeof(object)), format);
        }

        private static DslString ToString(object obj, DslString dslFormat)
        {
            // An error in the format takes precedence over everything else, including a null
            // value.
            if (dslFormat.HasError)
            {
                return new DslString(dslFormat.Error);
            }

            // A null value or a format without a value both give an empty string rather than an
            // error.
            if (obj == null || !dslFormat.HasValue)
            {
                return DslString.Empty;
            }

            if (obj is IDslDataType dslSource)
            {
                if (dslSource.HasError)
                {
                    return new DslString(dslSource.Error);
                }

                if (!dslSource.HasValue)
                {
                    return DslString.Empty;
                }

                try
                {
                    // A blank format falls back to the plain "{0}" placeholder; otherwise the
                    // format becomes a composite item. For example, a format of 000 gives
                    // "{0:000}", so the value 42 formats as "042".
                    var format = string.IsNullOrWhiteSpace(dslFormat.Value) ? "{0}" : "{0:" + dslFormat.Value + "}";
                    dynamic formattedValue = string.Format(format, dslSource.DynamicValue);
                    return new DslString(formattedValue);
                }
                catch (FormatException exc)
                {
                    // A format string that the value's type rejects comes back as an
                    // InvalidArguments error string, with the caught exception passed to the
                    // error.
                    return new DslString(
                        new DslError(
                            DslErrorCode.InvalidArguments,
                            string.Format(
                                "The 'format' parameter ('{0}') passed to the Text function is not valid for the value '{1}'.",
                                dslFormat.Value, dslSource.DynamicValue
                            ),
                            exc
                        )
                    );
                }
            }

            // Reached only for a non-null object that is not an IDslDataType; the message names
            // its runtime type.
            return new DslString(
                new DslError(
                    DslErrorCode.InvalidArguments,
                    "The Text function requires its 'value' parameter to be of type IDslDataType but was given '" +
                    obj.GetType().FullName + "'."
                )
            );
        }
    }
}
