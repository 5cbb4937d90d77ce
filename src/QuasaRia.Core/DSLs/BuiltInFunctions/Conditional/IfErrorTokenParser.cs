/*
 * Parses an IfError call of the form name(expression, ifError) into a LINQ conditional expression.
 * That expression yields ifError when the first argument reports an error, and the first argument
 * itself otherwise. Tokens are taken from the shared DslParser strictly left to right: name,
 * opening parenthesis, first argument, comma, second argument, closing parenthesis. The type
 * checks run only after the whole call has been consumed, and each failure raises a parser
 * exception positioned at the function token.
 */
using System;
using LINQ = System.Linq.Expressions;
using System.Reflection;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.DSLs.DataTypes;
using QuasaRia.Core.Extensions;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.Conditional
{ 
  public class IfErrorTokenParser<T> : ITokenParser<T> where T : Enum
  {
    private const string ExpressionParameterName = "expression";
    private const string IfErrorParameterName = "ifError";

    /// <summary>
    /// These token kinds count as punctuation; the caller supplies them, so the same parser works
    /// over any token enum.
    /// </summary>
    private readonly T openParenthesisToken, closeParenthesisToken, commaToken;

    public IfErrorTokenParser(T openParenthesisToken, T closeParenthesisToken  , T commaToken)
    {
      this.openParenthesisToken = openParenthesisToken;
      this.closeParenthesisToken = closeParenthesisToken;
      this.commaToken = commaToken;
    }


    public LINQ.Expression Parse(DslParser<T> parser)
    {
      //1. discard function name
      DslToken<T> functionToken = parser.DiscardToken();
      // The function name is kept only for the error messages below.
      string functionName = functionToken.Token.GetDisplayName();

      //2. discard opening parenthesis
      parser.DiscardOpenParenthesisToken(openParenthesisToken, functionToken);

      //3. parsing of the function's first parameter:
      LINQ.Expression dslDataTypeExpression = parser.ParseFunctionParameterToken(functionToken, ExpressionParameterName);
      Contract.RequiresNotNull(dslDataTypeExpression, ExpressionParameterName);

      // 4. Discard comma
      parser.DiscardCommaToken(commaToken, functionToken, ExpressionParameterName);

      LINQ.Expression ifError = parser.ParseFunctionParameterToken(functionToken, IfErrorParameterName);
      Contract.RequiresNotNull(ifError, IfErrorParameterName);

      // 5. discard closing parenthesis
      parser.DiscardCloseParenthesisToken(closeParenthesisToken, functionToken);

      // The first argument's static type becomes the type of the whole result. It is checked here
      // so that a non-DslDataType argument fails with a positioned parser exception instead of
      // Expression.Property failing to find HasError.
      Type type = dslDataTypeExpression.Type;

      //make sure the parameter is a DslDataType
      if (!typeof(IDslDataType).IsAssignableFrom(type))
        throw DslParser<T>.NewDslParserException(

          $"The '{functionName}' function at position {functionToken.StartIndex + 1} has a '{ExpressionParameterName}' parameter of an unsupported type '{type.FullName}'.",

          functionToken);

      //both parameters must be of the same type:
      if (type != ifError.Type)
      {
        // This branch is reached when the two types differ, e.g. a DslDecimal expression with a
        // DslBoolean fallback. Expression.Condition needs both of its branches to share one type,
        // so this check must stay ahead of it.
        string firstType = DslDataTypeHelper.DisplayName(type);
        string secondType = DslDataTypeHelper.DisplayName(ifError.Type);

        throw DslParser<T>.NewDslParserException(

        $"The '{functionName}' function at position {functionToken.StartIndex + 1} requires its '{ExpressionParameterName}'"
        + $" and '{IfErrorParameterName}' parameters to be of the same type, but one is '{firstType}', the other is '{secondType}'.",

        functionToken);
      }
      // The first argument's subtree appears both in the HasError test and as the false branch, so
      // it runs twice when it has no error.
      return LINQ.Expression.Condition(LINQ.Expression.Property(dslDataTypeExpression, iDslDataTypeHasErrorProperty), ifError, dslDataTypeExpression);
    }

    #region PropertyInfo - to make the code easier to read
    /// <summary>
    /// The property is resolved once per closed generic type. HasError is read through the
    /// interface, so any IDslDataType implementation works as the first argument.
    /// </summary>
    private static readonly PropertyInfo iDslDataTypeHasErrorProperty = typeof(IDslDataType).GetProperty(nameof(IDslDataType.HasError));
    #endregion

  }


}
