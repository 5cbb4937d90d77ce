#region

using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Reports.EventArgs;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using Newtonsoft.Json;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Validation;

#endregion

namespace QuasaRia.Core.Olap.Reports.DrillThroughs.Criteria
{
    /// <summary>
    ///     Uses a given expression to shove the selections into the target report.  Does not target any other point other than
    ///     what the expression returns.  Neither the source or target report selections will be considered.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class DrillThroughOnExpressionCriteria : DrillThroughCriteria
    {
        [JsonProperty]
        public string Expression { get; set; }

        internal override DrillThroughCriteriaResult DrillThrough(OlapReport targetReport,
                                                       Dictionary<Dimension, SingleDimensionSelection> selections,
                                                       Dimension targetDimension, DrillThroughEventArgs args)
        {
            // Throws when the expression is null or empty instead of clearing the target
            // selection.
            Contract.RequiresNotNullOrEmpty(Expression, "Expression");

            IOldLogger logger = IocContainer.Instance.Get<IOldLogger>();
            DrillThroughCriteriaResult result = new DrillThroughCriteriaResult();

            //if we are targeting a selector it will exist.  However if the selector was hidden in the target report we still need to toss our selections over to it.  Create a new selection to do this.
            //don't worry, we remove it later if the target selector is not visible.
            if(!HasTargetSelection(targetDimension, selections))
            {
                // Creates a selection for a target dimension the source did not provide, so the
                // expression result still has somewhere to go.
                Selection targetSelection = targetReport.Selections.DefaultSelection(targetDimension);
                //We don't want validation to occur as these are inadvertant creations
                targetSelection.ValidateOnChange = false;
                // Not mandatory, so leaving this created selection empty does not block the target
                // report.
                targetSelection.Mandatory = false;

                result.SingleDimensionSelection = targetSelection as SingleDimensionSelection;
                if(result.SingleDimensionSelection != null)
                {
                    // Multiple mode because the expression may return several members.
                    result.SingleDimensionSelection.SelectionMode = Olap.Selections.SelectionMode.Multiple;
                    // Safe to add without a duplicate check because the key was just found to be
                    // absent.
                    selections.Add(targetDimension, result.SingleDimensionSelection); //we can always add this selection here because we know it was null.
                }
            }

            // Checked again because the block above may have added the entry; it stays false only
            // when the default selection was not a SingleDimensionSelection.
            if(HasTargetSelection(targetDimension, selections))
            {
                SingleDimensionSelection targetSelection = SelectionForDimension(targetDimension, selections);
                // Cleared first so the result holds only what the expression returns, never
                // earlier source selections.
                targetSelection.Clear();

                ExpressionParser expressionParser =
                        new ExpressionParser(ExpressionParserConfiguration.CreateFromReport(targetReport, true, true, true));
                var expressionParserResult = expressionParser.ParseExpression(Expression, targetDimension);

                // Parse errors are reported as messages, not thrown, and any members that did
                // parse are still applied.
                expressionParserResult.ValidationErrors.ForEach((string msg) =>
                                                             {
                                                                 result.AddValidationMessage(msg, ValidationLevel.Error);
                                                             });
                targetSelection.AddRange(expressionParserResult.Members);
                // Negate is only changed when the expression states it; otherwise the existing
                // setting is kept.
                if (expressionParserResult.Negate.HasValue)
                {
                    targetSelection.Negate = expressionParserResult.Negate.Value;
                }
            }
            else
            {
                logger.Debug<DrillThroughOnExpressionCriteria>(
                                "Drill Through on Expression Criteria: Drilling to '" + TargetDimensionUniqueName +
                                "' however the dimension selector couldn't be created in the target report.", null);
            }
            return result;
        }

        /// <summary>
        ///     We don't care about retaining these values.
        /// </summary>
        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            return true;
        }

        public override IEnumerable<ValidationMessage> Validate(string drillThroughCaption)
        {
            var validations = base.Validate(drillThroughCaption).ToList();
            // An empty expression is rejected here because a blank value has to be written
            // explicitly as the blank member.
            if(String.IsNullOrWhiteSpace(Expression))
            {
                string msg = "The expression is empty.  If you want to pass a blank value, use the EmptyStringMember instead.  '<Blank>'.";
                validations.Add(ValidationMessage.Error(msg));
            }
            return validations;
        }
    }
}
