/*
 * Applies user edits to the active report's selections and variables. Each public method parses or
 * checks the input, updates the selection or its variable dimension, and on success goes through
 * UpdateReportWithUpdatedSelection. That helper tells the selection its value changed and, when no
 * report run is in progress, publishes a blank report run through the active report service.
 * Problems come back as messages rather than exceptions: an empty collection, or null from the BOM
 * part setter, means success. The methods read activeReportService.Report with no null check, so a
 * report must be open.
 */
using System.Security;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Olap.Selections.Variables;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Contracts;
using QuasaRia.SharedClientServices.Validators;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Web.Core.Reports.ReportRunning;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Web.Core.Reports.Selections;

public class SelectionsService
{
    private readonly IReportRunService reportRunService;
    private readonly IActiveReportService activeReportService;
    private readonly ILogger<SelectionsService> logger;

    public SelectionsService(
        IReportRunService reportRunService,
        IActiveReportService activeReportService,
        ILogger<SelectionsService> logger)
    {
        this.reportRunService = reportRunService;
        this.activeReportService = activeReportService;
        this.logger = logger;
    }


    /// <summary>
    /// Parse, validate and set a selection expression.
    /// Returns a collection of error messages, if any.
    /// </summary>
    public IEnumerable<string> ParseValidateAndSetMembers(SingleDimensionSelection singleDimensionSelection, string expression)
    {
        // Parse errors are returned at once, before the selection is touched.
        ExpressionParserResult expressionParserResult = SelectionValidator.ParseExpressionForSingleDimensionSelection(activeReportService.Report!, singleDimensionSelection, expression);

        if (expressionParserResult.ValidationErrors.Any())
        {
            return expressionParserResult.ValidationErrors;
        }

        IEnumerable<string> validationMessages = SelectionValidator.SetSelectedMembersAndValidate(singleDimensionSelection, expressionParserResult.Members!);

        // Negation is applied before the validation check, so it is set even when messages are
        // returned, and it is never reset to false here.
        if (expressionParserResult.Negate.GetValueOrDefault())
        {
            singleDimensionSelection.Negate = true;
        }

        // When there are validation messages, the report is not updated and no blank run happens.
        if (validationMessages.Any())
        {
            return validationMessages;
        }

        UpdateReportWithUpdatedSelection(singleDimensionSelection);

        return Enumerable.Empty<string>();
    }

    /// <summary>
    /// Updates selected members for selections.
    /// Returns a collection of error messages, if any.
    /// </summary>
    public IEnumerable<string> UpdateSelectedMembers(SingleDimensionSelection selection, IEnumerable<Member> selectedMembers)
    {
        // The report is updated only when validation produced no messages; the messages are
        // returned either way.
        IEnumerable<string> validationMessages = SelectionValidator.SetSelectedMembersAndValidate(selection, selectedMembers);

        if (!validationMessages.Any())
        {
            UpdateReportWithUpdatedSelection(selection);
        }

        return validationMessages;
    }

    /// <summary>
    /// Parse, validate and set an AsOfDateVariable selection expression.
    /// Returns a collection of error message, if any.
    /// </summary>
    public IEnumerable<string> ParseValidateAndSetMembers(AsOfDateVariableSelection asOfDateVariableSelection, string expression)
    {
        var errors = new List<string>();

        try
        {
            // DateTime.Parse uses the current culture. A null expression throws
            // ArgumentNullException and unreadable text throws FormatException, and both become
            // messages below. Other exceptions, such as a failed cast, are not caught.
            var newAsOfDate = DateTime.Parse(expression);

            ((AsOfDateVariableDimension)asOfDateVariableSelection.Dimension).UpdateAsOfDate(newAsOfDate);
            
            UpdateReportWithUpdatedSelection(asOfDateVariableSelection);
        }
        catch (ArgumentNullException)
        {
            errors.Add("You must provide a date.");
        }
        catch (FormatException ex)
        {
            errors.Add($"DateTime provided was invalid: {ex.Message}");
        }

        return errors;
    }

    /// <summary>
    /// Sets the fixed date for a BucketingFixedDateVariableSelection.
    /// Returns a collection of error messages, if any.
    /// </summary>
    public IEnumerable<string> SetFixedDateForBucketingFixedDateVariableSelection(BucketingFixedDateVariableSelection bucketingFixedDateVariableSelection,
        string expression)
    {
        var errors = new List<string>();

        try
        {
            // TryParse turns bad text into a message without an exception, so only failures in the
            // casts and updates below reach the catch.
            if (DateTime.TryParse(expression, out var fixedDate))
            {
                var bucketingFixedDateVariableDimension = (BucketingFixedDateVariableDimension)bucketingFixedDateVariableSelection.Dimension;
                bucketingFixedDateVariableDimension.UpdateFixedDate(fixedDate);

                // The plugin is updated from the dimension after the dimension holds the new fixed
                // date, and both happen before the selection change.
                var bucketingPlugin = activeReportService.Report!.PluginManager.Get<BucketingPlugin>();
                bucketingPlugin.UpdateFixedDate(bucketingFixedDateVariableDimension);

                UpdateReportWithUpdatedSelection(bucketingFixedDateVariableSelection);
            }
            else
            {
                errors.Add($"The date `{expression}` is not valid.");
            }
        }
        catch (Exception ex)
        {
            // The exception message is shown to the user, and the full exception is logged.
            errors.Add("Error updating BucketingFixedDateVariableSelection. " + ex.Message);
            logger.LogError(ex, "Error updating BucketingFixedDateVariableSelection.");
        }

        return errors;
    }

    /// <summary>
    /// Parse, validate and set a RelatedMemberVariableSelection expression.
    /// Returns a collection of error messages, if any.
    /// </summary>
    public IEnumerable<string> ParseValidateAndSetMember(RelatedMemberVariableSelection relatedMemberVariableSelection, string expression)
    {
        ExpressionParserResult expressionParserResult = SelectionValidator.ParseExpressionForRelatedMemberVariableSelection(
            activeReportService.Report!, relatedMemberVariableSelection, expression);

        // Parse errors are returned before any member is set.
        if (expressionParserResult.ValidationErrors.Any())
        {
            return expressionParserResult.ValidationErrors;
        }

        return SetMembersForRelatedMemberVariable(relatedMemberVariableSelection, expressionParserResult.Members!);
    }

    /// <summary>
    /// Sets members for a RelatedMemberVariableSelection.
    /// Returns a collection of error messages, if any.
    /// </summary>
    public IEnumerable<string> SetMembersForRelatedMemberVariable(RelatedMemberVariableSelection relatedMemberVariableSelection,
        IEnumerable<Member> selectedMembers)
    {
        Contract.RequiresNotNull(relatedMemberVariableSelection, nameof(relatedMemberVariableSelection));
        Contract.RequiresNotNull(selectedMembers, nameof(selectedMembers));

        // Exactly one member is accepted; an empty or a two-member list, for example, returns one
        // message and changes nothing.
        if (selectedMembers.Count() != 1)
        {
            return new[] { $"Exactly one Member must be selected for the variable for {relatedMemberVariableSelection.RelatedDimension.Name}." };
        }

        Member selectedMember = selectedMembers.Single();

        var errors = new List<string>();

        try
        {
            var dimension = ((RelatedMemberDimension)relatedMemberVariableSelection.Dimension);
            RelatedMemberVariableMember relatedMemberVariableMemberSelected = dimension.VariableMember;
            // The related member is assigned on the dimension's variable member, then the plugin
            // and the report are given the updated member, and only after that is the selection
            // change signalled.
            relatedMemberVariableMemberSelected.RelatedMember = selectedMember;

            OlapReport report = activeReportService.Report!;

            var variablesPlugin = report.PluginManager.Get<VariablesPlugin>(); 
            variablesPlugin.UpdateRelatedMemberVariableMember(relatedMemberVariableMemberSelected, null);

            report.UpdateVariables(new[] { relatedMemberVariableMemberSelected });
            
            UpdateReportWithUpdatedSelection(relatedMemberVariableSelection);
        }
        catch (Exception exception)
        {
            // Any failure in these steps becomes a message; steps completed before the failure are
            // not undone.
            errors.Add("Error updating related member. " + exception.Message);
            logger.LogError(exception, "Error updating related member.");
        }

        return errors;
    }
    
    /// <summary>
    /// Sets the member for a BOMPartVariableSelection.
    /// Returns an error message, if one occurs. Null is returned if no error message occurred.
    /// </summary>
    public string? SetSelectedMemberForBOMPartVariableSelection(BOMPartVariableSelection bomPartVariableSelection, Member selectedMember)
    {
        // Unlike the other methods, this one returns a single message or null.
        if (selectedMember == null)
        {
            return "A Member selection is required.";
        }

        // Only a DimensionMember can be a part member; the pattern both checks and casts.
        if (selectedMember is not DimensionMember partMember)
        {
            return "Selected Member was not of type 'DimensionMember'.";
        }

        try
        {
            var dimension = (BOMPartVariableDimension)bomPartVariableSelection.Dimension;
            dimension.VariableMember.PartMember = partMember;
            // The report's variables are updated with the changed variable member before the
            // selection change is signalled.
            activeReportService.Report!.UpdateVariables(new[] { dimension.VariableMember });

            UpdateReportWithUpdatedSelection(bomPartVariableSelection);
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "Error updating BOM Part variable member.");
            // The full exception is logged, and the caller gets its message with context added in
            // front.
            return "Error updating BOM Part variable member. " + exception.Message;
        }

        return null;
    }

    /// <summary>
    /// Shared final step of every successful update.
    /// </summary>
    private void UpdateReportWithUpdatedSelection(ISelection selection)
    {
        selection.OnSelectionValueChanged(activeReportService.Report!);

        // While a real run is in progress no blank run is published, so OnReportFinished listeners
        // do not receive a blank result in the middle of that run.
        if (!reportRunService.ReportRunInProgress)
        {
            activeReportService.InvokeBlankReportRun();
        }
    }
}
