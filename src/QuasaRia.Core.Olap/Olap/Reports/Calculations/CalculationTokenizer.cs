using QuasaRia.Core.DSLs;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Reports.Parsers.Elements;
using QuasaRia.Core.Olap.Reports.Parsers.Elements.Members;
using QuasaRia.Core.Olap.Reports.Parsers.Elements.Other;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Olap.Reports.Calculations
{
    /// <summary>
    /// Token definitions are matched by priority; a lower number wins over a higher one when
    /// patterns overlap.
    /// </summary>
    public class CalculationTokenizer : DslTokenizer<CalculationToken>
    {
        public CalculationTokenizer() : base(CalculationToken.SequenceTerminator, CalculationToken.InvalidToken)
        {
            // This needs to be added before OlapElementTokenParser.MemberRange, to give it a sueprior match priority.
            AddTokenDefinition(CalculationToken.DimensionValue, DimensionValueTokenParser.RegexPattern, 1);

            AddTokenDefinition(CalculationToken.DimensionSelections, DimensionSelectionsTokenParser.RegexPattern, 1);

            AddTokenDefinition(CalculationToken.MemberRange, MemberRangeTokenParser<CalculationToken>.RegexPattern, 1);

            // Priority 2 lets the ranges, dimension values and selections above match first where
            // a plain identifier would also match.
            AddTokenDefinition(CalculationToken.FieldOrItemIdentifier, OlapElementTokenParser<CalculationToken>.RegexPattern, 2);

            AddTokenDefinitions();
        }

        /// <summary>
        /// Get list of all token
        /// Find division signs in list
        /// Returns true if the operand following a division sign contains a member or a member range.
        /// </summary>
        public static bool ContainsDivisionWithMemberOperands(IEnumerable<DslToken<CalculationToken>> tokens)
        {
            // True once any division has a member or member range in its right-hand operand; the
            // loop then stops early.
            var remoteObject = false;

            //Do not need to check in all mathematical operator because null can be handle with division (Null divide by member = 0)
            if (tokens.Any(token => (token.Token == CalculationToken.Division)))
            {
                List<DslToken<CalculationToken>> list = tokens.ToList();
                int start = 0;
                int index;
                do
                {
                    index = list.FindIndex(start, token => (token.Token == CalculationToken.Division));
                    // A division at index 0 has no left operand and also ends the loop, since the
                    // condition needs index > 0.
                    if (index > 0)
                    {
                        int endOfOperand = FindEndOfOperand(list, index + 1, new[] { CalculationToken.Comma },
                            CalculationToken.OpenParenthesis, CalculationToken.CloseParenthesis,
                            CalculationToken.SequenceTerminator);

                        // The operand runs from the token after the division up to
                        // FindEndOfOperand's end index, exclusive, e.g. "/" at 3 and end 6 checks
                        // tokens 4 and 5.
                        if (list.Skip(index + 1).Take(endOfOperand - index - 1).Any(token => (token.Token == CalculationToken.FieldOrItemIdentifier || token.Token == CalculationToken.MemberRange)))
                        {
                            remoteObject = true;
                        }
                        // Continue searching after this division so later divisions in the same
                        // formula are also checked.
                        start = index + 1;
                    }
                } while (index > 0 && remoteObject == false);
            }

            return remoteObject;
        }

        //This used for fix the problem with lowercase return by validation and parser analysis
        public static string CorrectCase(string expression, IEnumerable<DslToken<CalculationToken>> tokens)
        {
            var expressionFinal = expression;

            foreach (var token in tokens)
            {
                var displayAttribute = token.Token.GetAttribute<System.ComponentModel.DataAnnotations.DisplayAttribute>();
                // Only tokens whose Display attribute has a group name are rewritten, using their
                // match pattern with word-boundary markers removed as the canonical spelling.
                if (displayAttribute != null && !string.IsNullOrEmpty(displayAttribute.GroupName))
                {
                    var pattern = token.Token.GetAttribute<DslTokenMatchAttribute>().RegexPattern.Replace(@"\b", "");

                    // Math.Min keeps Substring in range when a token ends at the last character.
                    expressionFinal = expressionFinal.Substring(0, token.StartIndex) + pattern + expressionFinal.Substring(Math.Min(token.EndIndex + 1, expressionFinal.Length));
                }
            }

            return expressionFinal;
        }


    }

}
