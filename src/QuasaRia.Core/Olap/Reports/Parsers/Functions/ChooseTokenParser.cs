/*
 * Parses a Choose call of the form name(index, result1, result2, ...) into an expression. At run
 * time that expression passes the index and all results to the private static Choose helper and
 * casts the returned object back to the result type. Parsing reads the index as a DslDecimal, then
 * loops over comma-separated results, requiring at least one result and requiring all of them to
 * have the same IDslDataType type. Choose gives errors precedence, then picks an argument by a
 * 1-based index, and returns an error value of the result type when the index is out of range.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using LINQ = System.Linq;
using System.Linq.Expressions;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.DSLs.DataTypes;
using QuasaRia.Core.Extensions;




namespace QuasaRia.Core.Olap.Reports.Parsers.Functions
{
  public class ChooseTokenParser<T> : ITokenParser<T> where T : Enum
  {
    private const string IndexParameterName = "index";

    private const string ResultParameterName = "result";

    /// <summary>
    /// These token kinds count as punctuation and are supplied by the caller for its own token
    /// enum.
    /// </summary>
    private readonly T openParenthesisToken, closeParenthesisToken, commaToken;

    public ChooseTokenParser(T openParenthesisToken, T closeParenthesisToken, T commaToken)
    {
      this.openParenthesisToken = openParenthesisToken;
      this.closeParenthesisToken = closeParenthesisToken;
      this.commaToken = commaToken;
    }


    /// <summary>
    /// The lookup needs NonPublic | Static because Choose is private and static; changing its name
    /// or signature makes this null and breaks the Expression.Call in Parse.
    /// </summary>
    private static readonly MethodInfo chooseMethod = typeof(ChooseTokenParser<T>).GetMethod(nameof(Choose), BindingFlags.NonPublic | BindingFlags.Static);
    /// <summary>
    /// The args array is filled by the NewArrayInit built in Parse, so every result is evaluated
    /// before the choice is made.
    /// </summary>
    private static object Choose(Type type, DslDecimal dslIndex, params IDslDataType[] args)
    {
      if (dslIndex.HasError)
      {
        // An index error is rewrapped in a new instance of type, so that type needs a constructor
        // taking the error.
        return Activator.CreateInstance(type, dslIndex.Error);
      }
      else if (args.Any(a => a.HasError))   //return the first error result
      {
        // This check runs before the index is used, so an error in any result wins, whether or not
        // that result would be chosen. The first erroring result in argument order is returned.
        return args.First(a => a.HasError);
      }

      //make sure the result is a valid index (index, below one, and beyond the length of the array)
      int index = dslIndex.ToInt32(out bool overflow);
      // The index is 1-based. With three results, index 2 returns args[1], while 0, 4 or an
      // overflowing conversion yields an InvalidArguments error.
      if (overflow || index <= 0 || index > args.Length)
      {
        DslError error = new DslError(
        DslErrorCode.InvalidArguments,
        $"The Choose function requires its '{IndexParameterName}' parameter ({dslIndex}) to be greater"
        + $" than or equal to one, and less than or equal to the number of '{ResultParameterName}' parameters ({args.Length}).", null);

        // The error is wrapped in an instance of type so the cast in the caller's expression still
        // holds.
        return Activator.CreateInstance(type, error);
      }
      return args[index - 1];
    }

    public Expression Parse(DslParser<T> parser)
    {
      //1. discard name of the function:
      DslToken<T> functionToken = parser.DiscardToken();

      string functionName = functionToken.Token.GetDisplayName();

      //2. discard opening parenthesis
      parser.DiscardOpenParenthesisToken(openParenthesisToken, functionToken);

      // The index is parsed as a DslDecimal, matching the dslIndex parameter of Choose.
      Expression index = parser.ParseNextTokenToDslDecimal(functionToken, IndexParameterName, false);

      List<Expression> results = new List<Expression>();

      // This stays null until the first result is stored; each later result is compared against
      // the previous result's type.
      Type resultType = null;

      // Each pass begins by consuming a comma, so at least one result is required. The loop
      // repeats while the next token is another comma.
      do
      {
        //parse the comma:
        parser.DiscardCommaToken(commaToken, functionToken, IndexParameterName);

        //parse one field
        Expression result = parser.ParseFunctionParameterToken(functionToken, ResultParameterName);

        if (result != null)
        {
          // The Count > 1 guard skips the comparison for the first result, when resultType is
          // still null.
          results.Add(result);
          // All of the results shall be of the same type
          if (results.Count > 1 && resultType != result.Type)
          {
            string firstType = DslDataTypeHelper.DisplayName(resultType);
            string secondType = DslDataTypeHelper.DisplayName(result.Type);

            throw DslParser<T>.NewDslParserException(

                $"The '{functionName}' function at position {functionToken.StartIndex + 1} requires its '{ResultParameterName}' parameters"
                + $" to be of the same type, but one is '{firstType}', another is '{secondType}'.",

                functionToken);
          }
          resultType = result.Type;
        }

        //make sure the result is of a supported type:
        if (result == null || !typeof(IDslDataType).IsAssignableFrom(resultType))
        {
          throw DslParser<T>.NewDslParserException(

              $"The '{functionName}' function at position {functionToken.StartIndex + 1} has a '{ResultParameterName}' parameter"
              + $" of an unsupported type '{resultType.FullName}'.",

              functionToken);
        }

      } while (parser.LookaheadFirst.Token.Equals(commaToken));


      parser.DiscardCloseParenthesisToken(closeParenthesisToken, functionToken);

      Type iDslDataType = typeof(IDslDataType);

      // Each result is converted to IDslDataType so it can fill the interface-typed array that
      // becomes the params argument of Choose.
      Expression[] resultsAsIDslDataType = results.Select(a => Expression.Convert(a, typeof(IDslDataType))).ToArray();

      NewArrayExpression newResultsArray = Expression.NewArrayInit(iDslDataType, resultsAsIDslDataType);

      // The resultType constant lets Choose create error values of the right type; the outer
      // Convert casts its object result back to that type.
      return Expression.Convert(
        Expression.Call(
          chooseMethod
          , Expression.Constant(resultType)
          , index
          , newResultsArray), resultType);
    }
  }
}
