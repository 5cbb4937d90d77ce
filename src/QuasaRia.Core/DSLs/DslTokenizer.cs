using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.DSLs
{
  /// <summary>
  /// Splits formula text into typed tokens by running every registered regex over the whole input
  /// and keeping, at each position, the match with the lowest precedence number. Token definitions
  /// must be registered by a subclass before Tokenize is called.
  /// </summary>
  public class DslTokenizer<T> where T : Enum
  {
    private T sequenceTerminator;
    private T invalidToken;

    private List<TokenDefinition<T>> tokenDefinitions = new List<TokenDefinition<T>>();

    public DslTokenizer(T sequenceTerminator)
    {
      this.sequenceTerminator = sequenceTerminator;
      // Using the terminator as the invalid token turns off reporting of unrecognized text,
      // because Tokenize compares the two and emits no invalid tokens when they are equal.
      invalidToken = sequenceTerminator;
    }

    public DslTokenizer(T sequenceTerminator, T invalidToken)
    {
      this.sequenceTerminator = sequenceTerminator;
      this.invalidToken = invalidToken;
    }

    public IEnumerable<DslToken<T>> Tokenize(string input)
    {
      Contract.RequiresNotNull(input, nameof(input));
      var tokenMatches = FindTokenMatches(input);

      // Matches are grouped by start index and sorted so the loop walks the input left to right,
      // one candidate set per position.
      var groupedByIndex = tokenMatches.GroupBy(x => x.StartIndex).OrderBy(x => x.Key).ToList();

      TokenMatch<T> lastMatch = null;
      bool checkInvalid = !object.Equals(invalidToken, sequenceTerminator);      
      for (int groupIndex = 0; groupIndex < groupedByIndex.Count; groupIndex++)
      {
        // Find the token with the highest precedence
        var bestMatch = groupedByIndex[groupIndex].OrderBy(x => x.Precedence).First();

        // A match that starts inside the previously emitted token is skipped, so overlapping
        // shorter matches never produce duplicate tokens. For example, after "abc" is taken at
        // 0..3, a match at 1 is ignored.
        if (lastMatch == null || bestMatch.StartIndex >= lastMatch.EndIndex)
        {
          // Text before the first match is reported as invalid. For example, "$$1" with a match at
          // 2 emits an invalid token "$$" covering 0..1.
          if (checkInvalid && lastMatch == null && bestMatch.StartIndex > 0)
          {
            // Output invalid token for first input.
            var tempString = input.Substring(0, bestMatch.StartIndex);
            yield return new DslToken<T>(invalidToken, tempString, 0, bestMatch.StartIndex - 1);
          }

          // A gap between the end of the last token and the start of this one is unrecognized
          // text, reported with inclusive end index StartIndex - 1.
          if (checkInvalid && lastMatch != null && bestMatch.StartIndex > lastMatch.EndIndex)
          {
            // Output invalid token for input between tokens
            var tempString = input.Substring(lastMatch.EndIndex, bestMatch.StartIndex - lastMatch.EndIndex);
            yield return new DslToken<T>(invalidToken, tempString, lastMatch.EndIndex, bestMatch.StartIndex - 1);
          }

          // Output token.
          yield return new DslToken<T>(bestMatch.Token, bestMatch.Value, bestMatch.StartIndex, bestMatch.EndIndex - 1);
          lastMatch = bestMatch;
        }
      }

      // If there was some input after a token that wasn't recognized, emit that as invalid as well.
      if (checkInvalid && lastMatch != null && lastMatch.EndIndex < input.Length)
      {
        var tempString = input.Substring(lastMatch.EndIndex, input.Length - lastMatch.EndIndex);
        yield return new DslToken<T>(invalidToken, tempString, lastMatch.EndIndex, input.Length - 1);
      }

      // No match at all means the whole non-empty input is invalid. Empty input yields only the
      // terminator.
      if (checkInvalid && lastMatch == null && input.Length > 0)
      {
        yield return new DslToken<T>(invalidToken, input, 0, input.Length - 1);
      }

      // Output SequenceTerminator at end of stream, to make parsing easier.
      yield return new DslToken<T>(sequenceTerminator, string.Empty, input.Length, input.Length);
    }

    /// <summary>
    ///   Given the index of the token that follows an operand (usually an operator), walks left to find
    ///   the index of the first token of that operand.
    /// 
    ///   Parenthesized groups are skipped as a whole, so in the sequence
    /// 
    ///     ( 1 + 2 / 3 ) mod 4
    /// 
    ///   starting at the 'mod' token yields the index of the opening parenthesis.
    /// 
    ///   The walk stops right after a stop token or an unmatched open parenthesis. If neither is found
    ///   before the beginning of the token list, 0 is returned.
    /// </summary>
    public static int FindStartOfOperand(List<DslToken<T>> tokens, int startIndex, IEnumerable<T> stopTokens, T openParenthesis, T closeParenthesis)
    {
      // The walk starts at the token just left of the operator. A close parenthesis raises the
      // nesting depth because the walk runs right to left.
      var leftIndex = startIndex - 1;
      var openParenCount = 0;
      bool foundTokenOrZero = false;
      while (leftIndex >= 0 && !foundTokenOrZero)
      {
        var token = tokens[leftIndex].Token;
        if (token.Equals(closeParenthesis))
        {
          openParenCount++;
        }
        else if (token.Equals(openParenthesis))
        {
          if (openParenCount == 0)
          {
            foundTokenOrZero = true;
          }
          else
          {
            openParenCount--;
          }
        }
        else if (stopTokens.Contains(token) && openParenCount == 0)
        {
          foundTokenOrZero = true;
        }

        // Stepping back one to the right makes the result the first token after the stop token or
        // open parenthesis, not the delimiter itself.
        if (foundTokenOrZero)
        {
          leftIndex++;
        }
        else
        {
          leftIndex--;
        }
      }

      // Reaching the start of the list without a delimiter means the operand begins at token 0.
      if (!foundTokenOrZero)
      {
        return 0;
      }

      return leftIndex;
    }

    /// <summary>
    /// Given an index for the start of an operator's operand, finds the input index of the end of the operand.
    /// </summary>
    public static int FindEndOfOperand(List<DslToken<T>> tokens, int startIndex, IEnumerable<T> stopTokens, T openParenthesis, T closeParenthesis, T sequenceTerminator)
    {
      // Unlike FindStartOfOperand, the scan includes startIndex itself, and it moves right, so an
      // open parenthesis raises the depth.
      var rightIndex = startIndex;
      var openParenCount = 0;
      bool stop = false;
      while (rightIndex < tokens.Count && !stop)
      {
        var token = tokens[rightIndex].Token;
        if (token.Equals(closeParenthesis))
        {
          // An unmatched close parenthesis ends the operand, so the operand of an operator inside
          // "( ... )" stops at the enclosing group's end.
          if (openParenCount == 0)
          {
            stop = true;
          }
          else
          {
            openParenCount--;
          }
        }
        else if (token.Equals(openParenthesis))
        {
          openParenCount++;
        }
        else if (stopTokens.Contains(token))
        {
          if (openParenCount == 0)
          {
            stop = true;
          }
        }
        else if (token.Equals(sequenceTerminator))
        {
          // The terminator stops the scan even when parentheses are still open. The result is the
          // index of the stopping token, or tokens.Count if none is found.
          stop = true;
        }

        if (!stop)
        {
          rightIndex++;
        }
      }

      return rightIndex;
    }

    /// <summary>
    /// This method finds all DslTokenMatchAttributes decorated on our
    /// enum and plugs those into our tokenizer's matching engine.
    /// Just call it as soon as you're ready to start tokenizing.
    /// </summary>
    protected void AddTokenDefinitions()
    {
      // Only enum fields carrying DslTokenMatchAttribute become definitions. Fields without it,
      // such as a terminator, are never matched from text.
      foreach (var dslToken in EnumExtensions.GetValues<T>())
      {
        var tokenMatch = dslToken.GetAttribute<DslTokenMatchAttribute>();
        if (tokenMatch != null)
        {
          AddTokenDefinition(dslToken, tokenMatch.RegexPattern, tokenMatch.Precedence);
        }
      }
    }
    
    /// <summary>
    /// This method lets you add additional token patterns that are not natively supported
    /// by the DslToken enum. Call this method before you Tokenize() each extra token.
    /// </summary>
    protected void AddTokenDefinition(T token, string regexPattern, int precedence)
    {
      // An empty pattern would match zero-width at every position, so it is rejected.
      Contract.RequiresNotNullOrEmpty(regexPattern, nameof(regexPattern));
      tokenDefinitions.Add(new TokenDefinition<T>(token, regexPattern, precedence));
    }

    /// <summary>
    /// Collects the regex matches of every token definition.
    /// </summary>
    private List<TokenMatch<T>> FindTokenMatches(string input)
    {
      var tokenMatches = new List<TokenMatch<T>>();

      foreach (var tokenDefinition in tokenDefinitions)
      {
        var matches = tokenDefinition.FindMatches(input);
        tokenMatches.AddRange(matches);
      }

      return tokenMatches;
    }
  }
}
