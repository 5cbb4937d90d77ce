/*
 * Parses a one-argument function whose argument must be a direct reference to a date bucketing
 * dimension, and returns that dimension's starting date as either a member or a DslDateTime
 * according to Return. The function's display name, taken from its token, appears in every error
 * message together with a one-based position. The parentheses and argument are all consumed before
 * the argument's type is checked, so a rejected argument still leaves the parser after the close
 * parenthesis.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.DSLs.DataTypes;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing.Dates;
using QuasaRia.Core.Olap.Elements.Members.Data.Values.Dates;
using System;
using System.Linq.Expressions;

namespace QuasaRia.Core.Olap.Reports.Parsers.Elements.Other
{
    public class BucketingDateTokenParser<T> : ITokenParser<T> where T : Enum
    {
        public enum ReturnType
        {
            Member, Date
        }

        private const string BucketingDimensionParameterName = "bucketingDimension";

        private T openParenthesisToken;
        private T closeParenthesisToken;
        public ReturnType Return { get; set; }

        public BucketingDateTokenParser(T openParenthesisToken, T closeParenthesisToken, ReturnType returnType)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
            Return = returnType;
        }

        public virtual Expression Parse(DslParser<T> parser)
        {
            var dslToken = parser.DiscardToken();
            // The token enum value's display name, not the source text, names the function in
            // messages.
            var functionName = ((System.Enum)dslToken.Token).GetDisplayName();
            parser.DiscardOpenParenthesisToken(openParenthesisToken, dslToken);
            var bucketingDimensionExpression = parser.ParseNextToken();
            // A null result means no argument expression was produced, and is reported as the
            // missing bucketingDimension parameter.
            if(bucketingDimensionExpression == null)
            {
                throw DslParser<T>.NewDslParserException(
                    $"Expected to find parameter '{BucketingDimensionParameterName}' for the function '{functionName}' at position {dslToken.StartIndex + 1}.",
                    dslToken);
            }
            parser.DiscardCloseParenthesisToken(closeParenthesisToken, dslToken);

            // Only a constant is accepted; a computed expression that might evaluate to a
            // bucketing dimension is rejected.
            if (!(bucketingDimensionExpression is ConstantExpression constantExpression))
            {
                throw DslParser<T>.NewDslParserException(
                    $"Function {functionName} at position {dslToken.StartIndex + 1} requires its " +
                    $"'{BucketingDimensionParameterName}' parameter to be a direct reference to a Bucketing dimension.",
                    dslToken);
            }

            if (constantExpression.Value is ICommonDateBucketingDimension bucketingDimension)
            {
                if (Return == ReturnType.Member)
                {
                    return Expression.Constant(bucketingDimension.StartingDate);
                }
                else
                {
                    // A date variable member supplies its own Value; any other starting member has
                    // its code value converted with GetValueAsDateTime.
                    var asDateVar = bucketingDimension.StartingDate as DateVariableMember;
                    DslDateTime dslDateTime =
                        new DslDateTime(asDateVar != null ? asDateVar.Value : bucketingDimension.StartingDate.CodeValue.GetValueAsDateTime());
                    return Expression.Constant(dslDateTime);
                }
            }
            else
            {
                throw DslParser<T>.NewDslParserException(
                    $"The '{BucketingDimensionParameterName}' parameter passed to the {functionName} function " +
                    $"at position {dslToken.StartIndex + 1} was not recognised as a Bucketing dimension.",
                    dslToken);
            }
        }
    }
}
