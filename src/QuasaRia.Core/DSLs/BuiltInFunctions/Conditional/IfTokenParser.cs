/*
 * Parses an If call of the form name(condition, ifTrue, ifFalse) into an expression that calls the
 * private static If helper through reflection at run time and casts its object result back to the
 * branch type. The parser consumes the name, the opening parenthesis, a condition parsed as a
 * DslBoolean, and the two branch arguments separated by commas. It checks that both branches share
 * one DslDataType before it takes the closing parenthesis. Parse and If are tied together through
 * ifMethod: the built call passes the branch type as a constant, so If can build an error value of
 * that type.
 */
using System;
using System.Reflection;
using System.Linq.Expressions;
using LINQ = System.Linq;
using QuasaRia.Core.DSLs.DataTypes;
using QuasaRia.Core.Extensions;

namespace QuasaRia.Core.DSLs.BuiltInFunctions.Conditional
{
  public class IfTokenParser<T> : ITokenParser<T> where T : Enum
  {
    private const string ConditionParameterName = "condition";
    private const string IfTrueParameterName = "ifTrue";
    private const string IfFalseParameterName = "ifFalse";

    /// <summary>
    /// These token kinds count as punctuation and are supplied by the caller for its own token
    /// enum.
    /// </summary>
    private readonly T openParenthesisToken, closeParenthesisToken, commaToken;

    public IfTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken  )
    {
      this.openParenthesisToken = openParenthesisToken;
      this.closeParenthesisToken = closeParenthesisToken;
      this.commaToken = commaToken;
    }

    public Expression Parse(DslParser<T> parser)
    {
      //1. discard function name
      DslToken<T> functionToken = parser.DiscardToken();
      string functionName = functionToken.Token.GetDisplayName();

      //2. discard opening parenthesis
      parser.DiscardOpenParenthesisToken(openParenthesisToken, functionToken);

      // The condition must parse as a DslBoolean, matching the condition parameter of If.
      Expression condition = parser.ParseNextTokenToDslBoolean(functionToken, ConditionParameterName);

      // 4. Discard comma
      parser.DiscardCommaToken(commaToken, functionToken, ConditionParameterName);

      Expression ifTrue = parser.ParseFunctionParameterToken(functionToken, IfTrueParameterName);

      parser.DiscardCommaToken(commaToken, functionToken, IfTrueParameterName);

      Expression ifFalse = parser.ParseFunctionParameterToken(functionToken, IfFalseParameterName);

      // The type of ifTrue becomes the result type, and ifFalse is only compared against it. That
      // is why the unsupported-type message names both parameters.
      Type type = ifTrue.Type;

      //make sure the parameter is a DslDataType
      if (!typeof(IDslDataType).IsAssignableFrom(type))
        throw DslParser<T>.NewDslParserException(

          $"The '{functionName}' function at position {functionToken.StartIndex + 1} has a '{IfTrueParameterName}' or '{IfFalseParameterName}'"
          + $" parameter of an unsupported type '{type.FullName}'.",

          functionToken);

      // All of the parameters must be of the same type.
      if (type != ifFalse.Type)
      {
        string firstType = DslDataTypeHelper.DisplayName(type);
        string secondType = DslDataTypeHelper.DisplayName(ifFalse.Type);

        throw DslParser<T>.NewDslParserException(

        $"The '{functionName}' function at position {functionToken.StartIndex + 1} requires its '{IfTrueParameterName}'"
        + $" and '{IfFalseParameterName}' parameters to be of the same type, but one is '{firstType}', the other is '{secondType}'.",

        functionToken);
      }

      // The closing parenthesis is consumed only after the type checks, so a type error is
      // reported before a missing parenthesis would be.
      parser.DiscardCloseParenthesisToken(closeParenthesisToken, functionToken);

      // Converting to the interface matches the parameter types of If; the outer Convert in the
      // return casts the object result back to type.
      UnaryExpression ifTrueAsIDslDataType = Expression.Convert(ifTrue, typeof(IDslDataType));
      UnaryExpression ifFalseAsIDslDataType = Expression.Convert(ifFalse, typeof(IDslDataType));

      return Expression.Convert(
        Expression.Call(
          ifMethod
          , Expression.Constant(type)
          , condition
          , ifTrueAsIDslDataType
          , ifFalseAsIDslDataType), type);
    }

    #region Co-dependent for Expression operations:
    /// <summary>
    /// GetMethod needs NonPublic | Static because If is private and static. Renaming it or changing
    /// its signature makes this lookup return null, and the Expression.Call in Parse then fails.
    /// </summary>
    private static readonly MethodInfo ifMethod = typeof(IfTokenParser<T>).GetMethod(nameof(If), BindingFlags.NonPublic | BindingFlags.Static);
    /// <summary>
    /// Both branches arrive already evaluated, and errors take precedence over the condition's
    /// value. For example, with the condition false and ifTrue in error, the ifTrue error is still
    /// returned.
    /// </summary>
    private static object If(Type type, DslBoolean condition, IDslDataType ifTrue, IDslDataType ifFalse)
    {
      if (condition.HasError)
      {
        // The condition's error is rewrapped in a new instance of the branch type, so that type
        // needs a constructor that accepts the error and the caller's cast to type holds.
        return Activator.CreateInstance(type, condition.Error);
      }
      else if (ifTrue.HasError)
      {
        return ifTrue;
      }
      else if (ifFalse.HasError)
      {
        return ifFalse;
      }
      else if (condition.IsTrue)
      {
        return ifTrue;
      }

      return ifFalse;
    }
    #endregion
  }


}
