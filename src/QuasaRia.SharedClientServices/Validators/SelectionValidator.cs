/*
 * Validates filter input for OLAP dimension selections. Two methods parse a filter expression
 * against a selection's dimension and turn a FormatException into a single type error. The rest
 * check member selections against the mandatory and single-value rules, with
 * SetSelectedMembersAndValidate replacing the selected members before running both checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Olap.Selections.Variables;
using QuasaRia.Core.Reports.Olap;

namespace QuasaRia.SharedClientServices.Validators
{
    public static class SelectionValidator
    {
        /// <summary>
        /// Returned as the only validation error when parsing throws a FormatException; other
        /// exceptions are not caught.
        /// </summary>
        private const string IncorrectTypeValidationMessage = "A value in the filter is not in the correct type.";

        public static ExpressionParserResult ParseExpressionForRelatedMemberVariableSelection(OlapReport olapReport, RelatedMemberVariableSelection relatedMemberVariableSelection, string expression)
        {
            try
            {
                var expressionParser = CreateExpressionParser(olapReport, relatedMemberVariableSelection);
                return expressionParser.ParseExpression(expression, relatedMemberVariableSelection.RelatedDimension);
            }
            catch (FormatException)
            {
                return new ExpressionParserResult
                {
                    ValidationErrors =
                    {
                        IncorrectTypeValidationMessage
                    }
                };
            }
        }

        public static ExpressionParserResult ParseExpressionForSingleDimensionSelection(OlapReport olapReport, SingleDimensionSelection singleDimensionSelection, string expression)
        {
            try
            {
                var expressionParser = CreateExpressionParser(olapReport, singleDimensionSelection);
                return expressionParser.ParseExpression(expression, singleDimensionSelection.Dimension);
            }
            catch (FormatException)
            {
                return new ExpressionParserResult
                {
                    ValidationErrors =
                    {
                        IncorrectTypeValidationMessage
                    }
                };
            }
        }

        /// <summary>
        /// validates whether the member selection applied to the singledimensionselection would result in a valid slection
        /// AND at the same time applies this selection to the singledimensionselection
        /// </summary>
        /// <returns>the validation error messages, empty if validation ok</returns>
        public static IEnumerable<string> SetSelectedMembersAndValidate(SingleDimensionSelection singleDimensionSelection, IEnumerable<Member> selectedMembers)
        {
            // The selection is changed before validating, so it keeps the new members even when
            // errors are returned.
            singleDimensionSelection.ClearSelectedMembers();
            singleDimensionSelection.AddRange(selectedMembers);

            var validationErrors = new List<string>();

            // Both checks always run, so up to two messages come back; e.g. a mandatory
            // single-value selection with two members passes the first and fails the second,
            // giving one message.
            if (!singleDimensionSelection.IsValidForMandatorySelection(out string errorMessage))
            {
                validationErrors.Add(errorMessage);
            }

            if (!singleDimensionSelection.IsValidForSingleSelection(out errorMessage))
            {
                validationErrors.Add(errorMessage);
            }

            return validationErrors;
        }

        public static bool IsValidForMandatorySelection(this SingleDimensionSelection singleDimensionSelection, out string validationErrorMessage)
        {
            // The message is set whatever the outcome and means something only when the method
            // returns false; single-value mode changes the wording.
            validationErrorMessage = "There must be at least one value selected in a mandatory selection.";
            if (singleDimensionSelection.SelectionMode == SelectionMode.Single)
            {
                validationErrorMessage = "There must be one value selected in a mandatory selection.";
            }
            // Fails only when the selection is mandatory and empty; an optional empty selection
            // passes.
            return !(singleDimensionSelection.Mandatory && singleDimensionSelection.IsEmpty);
        }

        public static bool IsValidForSingleSelection(this SingleDimensionSelection singleDimensionSelection, out string validationErrorMessage)
        {
            validationErrorMessage = "There is more than one value selected in this single value selection.";
            // Fails only in single-value mode with more than one selected member; an empty
            // selection passes here and is left to the mandatory check.
            return !(singleDimensionSelection.SelectionMode == SelectionMode.Single && singleDimensionSelection.SelectedMembers.Count() > 1);
        }

        private static ExpressionParser CreateExpressionParser(OlapReport olapReport, ISelection selection)
        {
            ExpressionParserConfiguration config;
            // Without a report the parser does not fetch members from the database and rejects an
            // empty expression; with one, the settings come from the report and the selection's
            // ValidateOnChange flag.
            if (olapReport == null)
            {
                config = new ExpressionParserConfiguration
                {
                    RetrieveMembersFromDatabase = false,
                    AllowEmptyExpression = false
                };
            }
            else
            {
                config = ExpressionParserConfiguration.CreateFromReport(olapReport, false, selection.ValidateOnChange, true);
            }

            return new ExpressionParser(config);
        }
    }
}
