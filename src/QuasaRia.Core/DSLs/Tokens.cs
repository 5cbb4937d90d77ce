/*
 * Wraps a regex for each token kind and reports every match as a TokenMatch for DslTokenizer to
 * choose among. A separate token parser consumes its token plus an optional empty parenthesis pair
 * and yields a constant from a callback.
 */
using System;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Text.RegularExpressions;

namespace QuasaRia.Core.DSLs
{
  [DebuggerDisplay("{token}")]
  public class TokenDefinition<T> where T : Enum
  {
    public Regex regex;
    private readonly T token;
    private readonly int precedence;

    public TokenDefinition(T token, string regexPattern, int precedence)
    {
      this.token = token;
      // Matching ignores case, and Singleline lets '.' match newlines.
      this.regex = new Regex(regexPattern, RegexOptions.Singleline | RegexOptions.IgnoreCase);
      this.precedence = precedence;
    }

    internal System.Collections.Generic.IEnumerable<TokenMatch<T>> FindMatches(string inputString)
    {
      MatchCollection matches = regex.Matches(inputString);

      for (int i = 0; i < matches.Count; i++)
      {
        yield return new TokenMatch<T>
        {
          StartIndex = matches[i].Index,
          EndIndex = (matches[i].Index) + matches[i].Length,
          Token = token,
          Value = matches[i].Value,
          Precedence = precedence
        };
      }
    }
  }

  public class TokenMatch<T> where T : Enum
  {
    public T Token { get; set; }
    public string Value { get; set; }
    public int StartIndex { get; set; }
    public int EndIndex { get; set; }
    /// <summary>
    /// DslTokenizer keeps the lowest number among the matches at one start index.
    /// </summary>
    public int Precedence { get; set; }
  }

  public class TokenToInjectExternalHandlerParser<T> : ITokenParser<T> where T : Enum
  {
    T openParenthesisToken;
    T closeParenthesisToken;
    private Func<object> operation;

    public TokenToInjectExternalHandlerParser(T openParenthesisToken, T closeParenthesisToken, Func<object> operation)
    {
      this.openParenthesisToken = openParenthesisToken;
      this.closeParenthesisToken = closeParenthesisToken;
      this.operation = operation;
    }

    public Expression Parse(DslParser<T> parser)
    {
      // The handler's own token is dropped first; an opening parenthesis right after it is dropped
      // too, followed by a close parenthesis token.
      parser.DiscardToken();

      if (parser.LookaheadFirst.Token.Equals(openParenthesisToken))
      {
        parser.DiscardToken();
        parser.DiscardToken(closeParenthesisToken, false);
      }

      // The operation runs once during parsing, and its result is fixed in the tree as a constant.
      return Expression.Constant(operation());
    }
  }
}
