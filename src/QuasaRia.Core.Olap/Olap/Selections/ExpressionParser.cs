/*
 * Turns comma-separated filter text into members of one dimension, and turns members back into
 * such text. ParseExpression splits the text, keeping square-bracketed values whole, then treats
 * each token as a range, a wildcard, the negation marker or a single value; single values are
 * resolved by ParseMember through special members, calculated members, variables and finally the
 * schema provider. Members, invalid members and error strings are gathered in one
 * ExpressionParserResult, and member validation runs only when parsing produced no errors. The
 * configuration decides whether empty input, missing members and non-database members are
 * accepted.
 */
namespace QuasaRia.Core.Olap.Selections
{
    using System.Collections.Generic;
    using System.Linq;
    using Elements.Dimensions;
    using Elements.Members;
    using Elements.Members.Data.Values;
    using Elements.Members.Data.Values.Dates;
    using Elements.Members.Scoped.Ranges;
    using Elements.Members.Scoped.WildCards;
    using QuasaRia.Core.Data;
    using QuasaRia.Core.Helpers;
    using QuasaRia.Core.Validation;

    /// <summary>
    /// Responsible for two responsibilities:
    /// 1) Taking a string expression that represents a <see cref="Dimension"/> to filter on, and pasring it into specific members
    /// that can be used in a selection.
    /// 2) Taking a selection and converting it back into a code expression
    /// </summary>
    public class ExpressionParser
    {
        /// <summary>
        /// Held for the parser's lifetime; its plugins, schema provider and flags are read on every
        /// parse.
        /// </summary>
        private readonly ExpressionParserConfiguration configuration;

        public ExpressionParser(ExpressionParserConfiguration configuration)
        {
            this.configuration = configuration;
        }

        /// <summary>
        /// Bad tokens do not throw; problems go into ValidationErrors, and tokens that could not be
        /// accepted may also appear in InvalidMembers.
        /// </summary>
        public ExpressionParserResult ParseExpression(string expression, Dimension dimension)
        {
            var result = new ExpressionParserResult();

            if (string.IsNullOrWhiteSpace(expression))
            {
                // Blank input gives an empty result, with an error only when empty expressions are
                // not allowed.
                if (!this.configuration.AllowEmptyExpression)
                {
                    result.ValidationErrors.Add("Expression cannot be empty.");
                }
            }
            else
            {
                var expressionMembers = ParseExpressionToMemberCodeValues(expression);

                foreach (string expressionMember in expressionMembers)
                {
                    string expressionMemberTrimmed = expressionMember.Trim();

                    // Both ends of a range are resolved with non-database members allowed, and the
                    // range is added only when both resolve; errors from either end are still
                    // recorded.
                    if (RangeMember.IsRange(expressionMemberTrimmed))
                    {
                        string[] members = RangeMember.SplitToUniqueNames(expressionMemberTrimmed);
                        // Anything other than exactly two parts is reported as an incomplete
                        // range.
                        if (members.Count() == 2)
                        {
                            Member startMember = this.ParseMember(members[0], dimension, true, result.ValidationErrors);
                            Member endMember = this.ParseMember(members[1], dimension, true, result.ValidationErrors);
                            if (startMember != null && endMember != null)
                            {
                                result.Members.Add(new RangeMember(startMember, endMember));
                            }
                        }
                        else
                        {
                            result.ValidationErrors.Add("Part of the range is missing: \"" + expressionMemberTrimmed + "\"");
                        }
                    }
                    else if (WildCardHelper.HasWildcards(expressionMemberTrimmed))
                    {
                        var wildCardMember = MemberUtils.CreateWildCardMember(dimension, new Variant(expressionMemberTrimmed));
                        // Wildcards on numeric dimensions are refused only when a schema provider
                        // exists and forbids them; without a provider every wildcard is accepted.
                        if (this.configuration.SchemaProvider != null && !this.configuration.SchemaProvider.AllowWildcardWithNumericType && dimension.VariantType.IsNumericType())
                        {
                            result.ValidationErrors.Add("Cannot use wildcards \"" + expressionMemberTrimmed + "\" with numeric dimension " + dimension.Caption);
                            result.InvalidMembers.Add(wildCardMember);
                        }
                        else
                        {
                            result.Members.Add(wildCardMember);
                        }
                    }
                    else if (string.Equals(expressionMemberTrimmed, "<Negate>"))
                    {
                        // Sets Negate but adds no member; when the marker is absent Negate stays
                        // null rather than false.
                        result.Negate = true;
                    }
                    else
                    {
                        // Single values may become non-database members only when members are not
                        // retrieved from the database.
                        var member = this.ParseMember(expressionMemberTrimmed, dimension, !this.configuration.RetrieveMembersFromDatabase, result.ValidationErrors);
                        if (member != null)
                        {
                            result.Members.Add(member);
                        }
                        else
                        {
                            var variant = new Variant(expressionMemberTrimmed);
                            // An unresolved value still yields a member built from the text, used
                            // as both code and caption, so it ends up either in Members or in
                            // InvalidMembers.
                            member = dimension.CreateNonDatabaseMember(variant, variant);
                            if (this.configuration.AddMissingMembers)
                            {
                                result.Members.Add(member);
                            }
                            else
                            {
                                result.ValidationErrors.Add("Cannot find \"" + expressionMemberTrimmed + "\" in " + dimension.CaptionOrName);
                                result.InvalidMembers.Add(member);
                            }
                        }
                    }
                }
            }

            // Runs after every expression, including blank ones.
            TryValidateMembers(result);

            return result;
        }

        public static string ToExpression(ISelectionHasSelectedMembers selection)
        {
            return ToExpression(selection.SelectedMembers);
        }

        /// <summary>
        /// Writes each member's code value, not its caption, so the text can be parsed back by
        /// ParseExpression.
        /// </summary>
        public static string ToExpression(IEnumerable<Member> members)
        {
            var expression = string.Empty;
            var separator = string.Empty;
            foreach (Member selectedMember in members)
            {
                // The member caption may contain the separator character for the selection-list, and may
                // therefore need to be surrounded by square brackets to distinguish it as being a single member.
                var memberCaption = selectedMember.CodeValue.GetValueAsString();
                // E.g. code values x and 1,2 give "x, [1,2]", which the parser reads back as the
                // two values x and 1,2.
                if (memberCaption.Contains(','))
                {
                    memberCaption = "[" + memberCaption + "]";
                }

                expression += separator + memberCaption;

                // The separator is empty before the first value so the result has no leading
                // comma.
                separator = ", ";
            }

            return expression;
        }

        /// <summary>
        /// Trace for "A, [B, C], D": A is closed by the first comma, the bracket copies B, C with
        /// its comma, the next comma closes it as "B, C", and the tail gives D. Text after a
        /// closing bracket joins the same value, and an unclosed bracket takes the rest of the
        /// string.
        /// </summary>
        private static IEnumerable<string> ParseExpressionToMemberCodeValues(string expression)
        {
            // Handle code values as being any string in between a start of the string, square brackets,
            // a comma, or the end of a string.
            expression = expression.Trim();
            var codeValues = new List<string>();

            var index = 0;
            var curr = string.Empty;
            while (index < expression.Length)
            {
                var letter = expression[index];
                if (letter == '[')
                {
                    // Used Square Brackets to encapsulate the name, as the name itself has a comma in it.
                    index++;
                    var inname = ' ';
                    // Stops on ']' without consuming it; the index++ at the end of the outer loop
                    // then steps over the bracket.
                    while (inname != ']' && index < expression.Length)
                    {
                        inname = expression[index];
                        if (inname != ']')
                        {
                            curr += inname.ToString();
                            index++;
                        }
                    }
                }
                else if (letter == ',')
                {
                    // new name
                    curr = curr.Trim();
                    // Empty tokens, as in "a,,b" or after a trailing comma, are dropped.
                    if (!string.IsNullOrWhiteSpace(curr))
                    {
                        codeValues.Add(curr);
                    }

                    curr = string.Empty;
                }
                else
                {
                    curr += letter.ToString();
                }

                index++;
            }

            // The last value has no comma after it, so it is added here.
            curr = curr.Trim();
            if (!string.IsNullOrWhiteSpace(curr))
            {
                codeValues.Add(curr);
            }

            return codeValues;
        }

        /// <summary>
        /// Special-member checks run in sequence and a later match overwrites an earlier one;
        /// calculated members, variables and the database are consulted only while nothing has
        /// matched.
        /// </summary>
        private Member ParseMember(string memberName, Dimension dimension, bool allowNonDatabaseMember, List<string> validationErrors)
        {
            Member result = null;
            var trimmedName = memberName.Trim();

            var codeValue = new Variant(trimmedName);

            // Perform special check on codeValue to determine if it is a NullMember
            if (NullMember.IsNullMember(trimmedName))
            {
                result = NullMember.Get(dimension);
            }

            // Perform special check on codeValue to determine if it is an Empty string member
            if (EmptyStringMember.IsEmptyStringMember(trimmedName))
            {
                result = EmptyStringMember.Get(dimension);
            }

            // Performance an asterisk/wildcard special check
            if (AsteriskMember.IsAsteriskMember(trimmedName))
            {
                result = AsteriskMember.Get(dimension);
            }

            // Perform special check on codeValue to determine if it is a TodayMember
            if (TodayMember.IsTodayMember(trimmedName) && dimension.VariantType.HasDates())
            {
                  // Reached only for dimensions whose type has dates; on other dimensions the word
                  // falls through to the later lookups.
                  result = DateVariableMember.Get<TodayMember>(dimension);
            }

            // Perform special check on codeValue to determine if it is a AsOfDateMember
            if (AsOfDateMember.IsAsOfDateMember(trimmedName) && dimension.VariantType.HasDates())
            {
                    result = DateVariableMember.Get<AsOfDateMember>(dimension);
            }

            // Perform special check to see if it is a Calculated Member
            if (result == null && configuration.CalculationPlugin != null)
            {
                // Compares each calculated member's code value with the text as a Variant; the
                // first match wins.
                result = configuration.CalculationPlugin.CalculatedMembersInDimension(dimension).FirstOrDefault(m => m.CodeValue == codeValue);
            }

            // Perform special check for variables too!  e.g  "Variable:Start Date"
            if (result == null && configuration.VariablesPlugin != null)
            {
                result = configuration.VariablesPlugin.GetVariableMember(dimension, trimmedName);
            }

            // Now try the DB.
            if (result == null)
            {
                object tryPromoteTo;
                // A type mismatch is reported but does not stop the lookup, so a member may still
                // be returned alongside the error.
                if (!codeValue.TryConvert(dimension.VariantType, out tryPromoteTo))
                {
                    validationErrors.Add("Could not interpret the selection '" + memberName + "' as a value of type " + dimension.VariantType.ToString().ToLower() + ".");
                }

                // With a schema provider the lookup goes there and the flag is passed on; without
                // one, a non-database member is built only when allowed, else the result stays
                // null.
                if (this.configuration.SchemaProvider != null)
                {
                    result = this.configuration.SchemaProvider.GetMemberByCode(this.configuration.ReportCubeUniqueName, dimension, codeValue, allowNonDatabaseMember);
                }
                else if (allowNonDatabaseMember)
                {
                    result = dimension.CreateNonDatabaseMember(codeValue, codeValue);
                }
            }

            return result;
        }

        private static void TryValidateMembers(ExpressionParserResult result)
        {
            // Member validation runs only when parsing found no errors and produced members; only
            // error-level messages are kept.
            if (result.ValidationErrors.Any()) return;

            if (!result.Members.Any()) return;

            var validationErrors = result
                .Members
                .SelectMany(x => x.Validate())
                .Where(x => x.Level == ValidationLevel.Error)
                .Select(x => x.Message);

            if (validationErrors.Any())
                result.ValidationErrors.AddRange(validationErrors);
        }
    }
}
