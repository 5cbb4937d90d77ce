/*
 * Holds the editable state of a date member selection form and converts it to and from OLAP
 * members. The constructor takes the dimension and builds an expression parser from the report. It
 * then seeds the form fields from the members already selected, via
 * DateMemberSelectionHelper.ConfigureInitialState. CalculateSelectedDateMembers packs the fields
 * for the current DateType into a DateMemberSelectionModel and hands it, with the dimension and
 * parser, to DateMemberSelectionHelper.CalculateDateMembers. Validate checks only the range and
 * custom filter cases, and it uses the same parser that turns the filter into members.
 */
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.SharedClientServices.MemberSelection;
using QuasaRia.SharedClientServices.MemberSelection.DateMemberSelection;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace QuasaRia.WebReader.Components.MemberSelection.DateMemberSelection
{
    /// <summary>
    /// Implementing IValidatableObject lets DataAnnotations validation call Validate for rules that
    /// depend on more than one field.
    /// </summary>
    public class DateMemberSelectionViewModel
            : IValidatableObject
    {
        public AttributeDimension AttributeDimension { get; }
        public Core.Olap.Selections.ExpressionParser ExpressionParser { get; }
        public bool IsAsOfDateEnabled { get; }

        public bool ShowCustomFilter { get; }

        public DateMemberSelectionType DateType { get; set; }
        /// <summary>
        /// The three date fields default to today, so a date input still shows a value when the
        /// initial state does not set that field.
        /// </summary>
        public DateTime SingleDateTime { get; set; } = DateTime.Today;
        public DateTime InclusiveDateRangeStart { get; set; } = DateTime.Today;
        public DateTime InclusiveDateRangeEnd { get; set; } = DateTime.Today;
        public InclusiveDateMemberSelectionType InclusiveDateType { get; set; } = InclusiveDateMemberSelectionType.SpecificDate;
        public string CustomFilterText { get; set; } = string.Empty;

        public DateMemberSelectionViewModel(SelectMembersSettings selectMembersSettings)
        {
            // The cast assumes the settings carry an AttributeDimension; any other dimension type
            // throws InvalidCastException here.
            AttributeDimension = (AttributeDimension)selectMembersSettings.Dimension;
            Core.Olap.Selections.ExpressionParserConfiguration configuration = Core.Olap.Selections.ExpressionParserConfiguration.CreateFromReport(selectMembersSettings.Report, false, false, false);
            ExpressionParser = new Core.Olap.Selections.ExpressionParser(configuration);
            // As-of-date is enabled only when the report has a VariablesPlugin that returns a
            // non-null as-of-date member; a missing plugin makes the ?. chain yield null, and so
            // false.
            IsAsOfDateEnabled = selectMembersSettings.Report.PluginManager.GetIfExists<Core.Reports.Olap.Plugins.VariablesPlugin>()?.AsOfDateMember() != null;
            // The custom filter option is offered only in multiple selection mode.
            ShowCustomFilter = selectMembersSettings.SelectionMode == Core.Olap.Selections.SelectionMode.Multiple;

            ConfigureInitialStateFromSelectedMembers(selectMembersSettings.CurrentSelectedMembers);
        }

        private void ConfigureInitialStateFromSelectedMembers(IEnumerable<Member> currentSelectedMembers)
        {
            DateMemberSelectionModel dateMemberSelectionModel = DateMemberSelectionHelper.ConfigureInitialState(currentSelectedMembers);

            DateType = dateMemberSelectionModel.DateTypeSelected;

            // Only the fields for the detected type are copied, so the other types keep today's
            // date or empty text if the user switches type.
            switch (DateType)
            {
                case DateMemberSelectionType.SingleDate:
                    SingleDateTime = dateMemberSelectionModel.SingleDate;
                    break;
                case DateMemberSelectionType.InclusiveDateRange:
                    InclusiveDateRangeStart = dateMemberSelectionModel.StartDate;
                    InclusiveDateRangeEnd = dateMemberSelectionModel.EndDate;
                    break;
                case DateMemberSelectionType.CustomFilter:
                    CustomFilterText = dateMemberSelectionModel.CustomFilterText;
                    break;
            }

            // This is set outside the switch, so the inclusive date type is restored whatever
            // DateType was detected.
            InclusiveDateType = dateMemberSelectionModel.InclusiveDateTypeSelected;
        }

        /// <summary>
        /// Mirrors ConfigureInitialStateFromSelectedMembers. It writes only the active type's
        /// fields into a fresh model, so values left in the fields of other types never reach the
        /// helper.
        /// </summary>
        public IEnumerable<Member> CalculateSelectedDateMembers()
        {
            DateMemberSelectionModel dateMemberSelectionModel = new DateMemberSelectionModel();
            dateMemberSelectionModel.DateTypeSelected = DateType;
            switch (DateType)
            {
                case DateMemberSelectionType.SingleDate:
                    dateMemberSelectionModel.SingleDate = SingleDateTime;
                    break;
                case DateMemberSelectionType.InclusiveDateRange:
                    dateMemberSelectionModel.StartDate = InclusiveDateRangeStart;
                    dateMemberSelectionModel.EndDate = InclusiveDateRangeEnd;
                    break;
                case DateMemberSelectionType.CustomFilter:
                    dateMemberSelectionModel.CustomFilterText = CustomFilterText;
                    break;
            }
            dateMemberSelectionModel.InclusiveDateTypeSelected = InclusiveDateType;

            IEnumerable<Member> members = DateMemberSelectionHelper.CalculateDateMembers(dateMemberSelectionModel, AttributeDimension, ExpressionParser);

            return members;
        }

        /// <summary>
        /// Only InclusiveDateRange and CustomFilter are checked; for any other DateType the
        /// returned list is empty.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> results = new List<ValidationResult>();

            switch (DateType)
            {
                case DateMemberSelectionType.InclusiveDateRange:
                    // Equal start and end pass, which gives a one-day range; the error is attached
                    // to the start field only.
                    if (InclusiveDateRangeStart > InclusiveDateRangeEnd)
                    {
                        ValidationResult result = new ValidationResult("Start Date cannot be after End Date.", new[] { nameof(InclusiveDateRangeStart) });
                        results.Add(result);
                    }
                    break;
                case DateMemberSelectionType.CustomFilter:
                    // Parsing uses the same parser and dimension that CalculateSelectedDateMembers
                    // passes to the helper, so validation sees the members the selection would
                    // produce.
                    Core.Olap.Selections.ExpressionParserResult expressionParserResult = ExpressionParser.ParseExpression(CustomFilterText, AttributeDimension);

                    if (expressionParserResult.ValidationErrors.Any())
                    {
                        IEnumerable<ValidationResult> expressionResults = expressionParserResult.ValidationErrors.Select(error => new ValidationResult(error, new[] { nameof(CustomFilterText) }));
                        results.AddRange(expressionResults);
                    }

                    // Members are checked even when parse errors were already added, so one filter
                    // can yield both kinds of messages; each member that fails DateMemberValidator
                    // adds its own message.
                    foreach (Member member in expressionParserResult.Members)
                    {
                        if (!Core.Olap.Selections.DateMemberValidator.IsValid(member))
                        {
                            ValidationResult result = new ValidationResult($"'{member.CodeValue}' could not be parsed into a valid date filter.", new[] { nameof(CustomFilterText) });
                            results.Add(result);
                        }
                    }

                    break;
            }

            return results;
        }
    }
}
