/*
 * Parses a Lookup call of the form name(lookup, match1, result1, match2, result2, ..., default)
 * into nested conditional expressions. These compare lookup against each match in turn and yield
 * the result paired with the first equal match, or the default when none is equal.
 * ParseArgumentsRecursive consumes one match/result pair per call and recurses for the rest. An
 * argument followed directly by the closing parenthesis is taken as the default. The nesting is
 * built from the inside out, so the first pair becomes the outermost test.
 */
using System;
using System.Reflection;
using LINQ = System.Linq;
using System.Linq.Expressions;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.DSLs.DataTypes;
using QuasaRia.Core.Extensions;

namespace QuasaRia.Core.Olap.Reports.Parsers.Functions
{
  public class LookupTokenParser<T> : ITokenParser<T> where T : Enum
  {
    private const string LookupParameterName = "lookup";
    private const string MatchParameterName = "match";
    private const string ResultParameterName = "result";
    private const string DefaultParameterName = "default";

    private readonly T openParenthesisToken, closeParenthesisToken, commaToken;

    public LookupTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
    {
      this.openParenthesisToken = openParenthesisToken;
      this.closeParenthesisToken = closeParenthesisToken;
      this.commaToken = commaToken;
    }


    #region Co-dependent for Expression operations:
    private static readonly PropertyInfo iDslDataTypeHasValueProperty = typeof(IDslDataType).GetProperty(nameof(IDslDataType.HasValue));
    /// <summary>
    /// IsTrue turns a DslBoolean equality result into the bool that Expression.Condition requires
    /// as its test.
    /// </summary>
    private static readonly PropertyInfo dslBooleanIsTrueProperty = typeof(DslBoolean).GetProperty(nameof(DslBoolean.IsTrue));
    #endregion

    public Expression Parse(DslParser<T> parser)
    {
      //1. discard name of the function:
      DslToken<T> functionToken = parser.DiscardToken();

      string functionName = functionToken.Token.GetDisplayName();

      //2. discard opening parenthesis
      parser.DiscardOpenParenthesisToken(openParenthesisToken, functionToken);

      //3. Parse lookup
      Expression lookup = parser.ParseFunctionParameterToken(functionToken, LookupParameterName);

      //4. Discard comma
      parser.DiscardCommaToken(commaToken, functionToken, LookupParameterName);

      // This returns once the final default argument has been parsed, leaving the closing
      // parenthesis as the next token.
      Expression recursiveArgsParseResult = ParseArgumentsRecursive(parser, functionToken, functionName, lookup);

      parser.DiscardToken(closeParenthesisToken);

      return recursiveArgsParseResult;
    }

    /// <summary>
    /// Trace for name(x, 1, "a", 2, "b", "z"): the first call parses 1 and "a", the second parses 2
    /// and "b", and the third parses "z", sees the closing parenthesis and returns it. The result
    /// is Condition(x==1, "a", Condition(x==2, "b", "z")).
    /// </summary>
    private Expression ParseArgumentsRecursive(DslParser<T> parser, DslToken<T> functionToken, string functionName, Expression lookup)
    {
      //match
      Expression match = parser.ParseFunctionParameterToken(functionToken, MatchParameterName);

      // The default is parsed under the match parameter name and is never compared with the lookup
      // type. Its type is checked only against the last result, by the calling level.
      if (parser.LookaheadFirst.Token.Equals(closeParenthesisToken))
      {
        return match; //this is the default value
      }

      //The lookup and the match must have the same type
      if (lookup.Type != match.Type)
      {
        string firstType = DslDataTypeHelper.DisplayName(lookup.Type);
        string secondType = DslDataTypeHelper.DisplayName(match.Type);

        throw DslParser<T>.NewDslParserException(

        $"The '{functionName}' function at position {functionToken.StartIndex + 1} requires its '{LookupParameterName}'"
        + $" and '{MatchParameterName}' parameters to be of the same type, but one is '{firstType}', the other is '{secondType}'.",

        functionToken);
      }

      // Equality is built by DslDataTypeHelper. When it yields a DslBoolean, only its IsTrue value
      // counts, so any other outcome falls through to the next pair.
      Expression test = DslDataTypeHelper.EqualityExpression(lookup, match);
      if (test.Type == typeof(DslBoolean))
      {
        test = Expression.Property(test, dslBooleanIsTrueProperty);
      }

      parser.DiscardCommaToken(commaToken, functionToken, MatchParameterName);

      // Determine results of the test
      Expression result = parser.ParseFunctionParameterToken(functionToken, ResultParameterName);

      parser.DiscardCommaToken(commaToken, functionToken, ResultParameterName);

      // Recursing before the type check means the inner chain, ending in the default, is fully
      // parsed first. A result type mismatch is therefore reported only after the rest of the call
      // has been read.
      Expression args = ParseArgumentsRecursive(parser, functionToken, functionName, lookup);

      //All results must have the same return type
      if (result.Type != args.Type)
      {
        // Every result and the default must agree, because Expression.Condition requires both of
        // its branches to share one type.
        string firstType = DslDataTypeHelper.DisplayName(result.Type);
        string secondType = DslDataTypeHelper.DisplayName(args.Type);

        throw DslParser<T>.NewDslParserException(

          $"The '{functionName}' function at position {functionToken.StartIndex + 1} requires its '{ResultParameterName}'"
          + $" parameters to be of the same type, but one is '{firstType}', another is '{secondType}'.", 
          
          functionToken);
      }

      // The test, result and args are joined in that order, so an earlier match shadows any later
      // equal match.
      return Expression.Condition(test, result, args);
    }

  }


}
