/*
 * Backs the date filter dialog for one DateTime dimension: the user picks a single date, an
 * inclusive date range or a custom filter expression. The constructor loads the current choice
 * from the selected members through DateMemberSelectionHelper.ConfigureInitialState.
 * GetSelectedMembers packs the fields into a shared DateMemberSelectionModel and lets
 * DateMemberSelectionHelper.CalculateDateMembers build the members. Validate checks only the range
 * order and the custom expression, using the same ExpressionParser. Change notifications are
 * fanned out because InclusiveIsAsOfDateEnabled and AsOfDateTooltip are derived from other
 * properties.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Controls;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Validation;
using QuasaRia.SharedClientServices.MemberSelection;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.Helpers.Controls;
using QuasaRia.UI.WPF.ViewModels.Messages;
using QuasaRia.UI.WPF.Views.Selections;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using SelectionMode = QuasaRia.Core.Olap.Selections.SelectionMode;
using SharedDateMemberSelection = QuasaRia.SharedClientServices.MemberSelection.DateMemberSelection;

namespace QuasaRia.UI.WPF.ViewModels.Selections
{
    public class DateMemberSelectionViewModel : QuasaRiaViewModel, ISelectMembersViewModel
    {
        private readonly Dimension dimension;
        private readonly SelectionMode memberSelectionMode;
        private readonly ExpressionParser expressionParser;
        private DateMemberSelectionType dateTypeSelected;
        /// <summary>
        /// Defaults to SpecificDate, but ConfigureInitialState overwrites it with the value loaded
        /// from the current members.
        /// </summary>
        private InclusiveDateMemberSelectionType inclusiveDateTypeSelected = InclusiveDateMemberSelectionType.SpecificDate;
        private Boolean isAsOfDateEnabled;

        public MessagePanelViewModel MessagePanelViewModel { get; } = new MessagePanelViewModel();

        /// <summary>
        /// The custom filter option is offered only in Multiple selection mode.
        /// </summary>
        public Boolean ShowCustomFilter => memberSelectionMode == SelectionMode.Multiple;

        public DateMemberSelectionType DateTypeSelected
        {
            get { return dateTypeSelected; }
            set
            {
                // Raises changes even when the value is unchanged, and also raises
                // InclusiveIsAsOfDateEnabled because that value depends on the date type.
                dateTypeSelected = value;
                RaisePropertyChanged(() => DateTypeSelected);
                RaisePropertyChanged(() => InclusiveIsAsOfDateEnabled);
            }
        }

        public InclusiveDateMemberSelectionType InclusiveDateTypeSelected
        {
            get { return inclusiveDateTypeSelected; }
            set
            {
                inclusiveDateTypeSelected = value;
                RaisePropertyChanged(() => InclusiveDateTypeSelected);
                RaisePropertyChanged(() => InclusiveIsAsOfDateEnabled);
            }
        }

        /// <summary>
        /// StartDate also serves as the single date for SingleDate; both dates default to today and
        /// are overwritten only for the type that was loaded.
        /// </summary>
        public DateTime StartDate { get; set; } = DateTime.Today;

        public DateTime EndDate { get; set; } = DateTime.Today;

        public String CustomFilterText { get; set; }

        public Boolean IsAsOfDateEnabled
        {
            get { return isAsOfDateEnabled; }
            set
            {
                isAsOfDateEnabled = value;
                RaisePropertyChanged(() => IsAsOfDateEnabled);
                RaisePropertyChanged(() => InclusiveIsAsOfDateEnabled);
                RaisePropertyChanged(() => AsOfDateTooltip);
            }
        }

        /// <summary>
        /// Example: with an as-of date enabled and InclusiveDateRange selected this is true, and
        /// switching to SingleDate makes it false, which is why three setters raise it.
        /// </summary>
        public Boolean InclusiveIsAsOfDateEnabled => isAsOfDateEnabled && DateTypeSelected == DateMemberSelectionType.InclusiveDateRange;

        public String AsOfDateTooltip
        {
            get
            {
                // Returns null when the as-of date is enabled, so no tooltip text is shown then.
                if (!IsAsOfDateEnabled) return "There is no As Of Date variable defined in this report.";
                return null;
            }
        }

        public Boolean AnyAdvisoryMessages => AdvisoryMessages.Any();

        public ObservableCollection<Tuple<String, String>> AdvisoryMessages { get; set; } = new ObservableCollection<Tuple<String, String>>();

        public DateMemberSelectionViewModel(Dimension dimension, IEnumerable<Member> currentSelectedMembers, SelectionMode memberSelectionMode, ExpressionParser expressionParser)
        {
            // Rejects any dimension whose source type is not DateTime through Contract.Requires.
            Contract.Requires<ArgumentException>(dimension.DataSourceDataType == typeof(DateTime), "This control can only be used with DateTimes");
            this.dimension = dimension;
            this.memberSelectionMode = memberSelectionMode;
            this.expressionParser = expressionParser;

            MessagePanelViewModel.Clear();
            MessagePanelViewModel.IsVisible = false;
            ConfigureInitialState(currentSelectedMembers);
        }

        public UserControl CreateUserControl()
        {
            return new DateMemberSelectionView(this);
        }

        public String GetDialogTitle()
        {
            if (memberSelectionMode == SelectionMode.Single)
            {
                return "Select a date for " + dimension.Caption;
            }

            return "Configure date filter for " + dimension.Caption;
        }
        
        public IEnumerable<ValidationMessage> Validate()
        {
            var messages = new List<ValidationMessage>();

            switch (dateTypeSelected)
            {
                case DateMemberSelectionType.InclusiveDateRange:
                    // Example: a start one day after the end gives one error; equal dates pass.
                    // SingleDate and any other type are never rejected here.
                    if (StartDate > EndDate) messages.Add(ValidationMessage.Error("The start date cannot be after the end date."));
                    break;

                case DateMemberSelectionType.CustomFilter:
                    // Parse errors and invalid parsed members are both collected, so one filter
                    // can yield several messages.
                    var parseResult = expressionParser.ParseExpression(CustomFilterText, dimension);
                    if (parseResult.ValidationErrors.Any())
                    {
                        var errors = parseResult.ValidationErrors.Select(x => ValidationMessage.Error(x));
                        messages.AddRange(errors);
                    }

                    foreach (var member in parseResult.Members)
                    {
                        if (!DateMemberValidator.IsValid(member))
                        {
                            messages.Add(ValidationMessage.Error($"'{member.CodeValue}' could not be parsed into a valid date filter."));
                        }
                    }

                    break;
                default:
                    break;
            }

            return messages;
        }

        public IEnumerable<Member> GetSelectedMembers()
        {
            return CalculateSelectedDateMembers();
        }

        private IEnumerable<Member> CalculateSelectedDateMembers()
        {
            var dateSelectionModel = new SharedDateMemberSelection.DateMemberSelectionModel();
            // Only the fields for the chosen type are copied; the others stay at the model's
            // defaults.
            dateSelectionModel.DateTypeSelected = dateTypeSelected;
            switch (dateTypeSelected)
            {
                case DateMemberSelectionType.SingleDate:
                    dateSelectionModel.SingleDate = StartDate;
                    break;

                case DateMemberSelectionType.InclusiveDateRange:
                    dateSelectionModel.StartDate = StartDate;
                    dateSelectionModel.EndDate = EndDate;
                    break;

                case DateMemberSelectionType.CustomFilter:
                    dateSelectionModel.CustomFilterText = CustomFilterText;
                    break;

                default:
                    break;
            }

            // Copied whatever the date type, so the inclusive sub-choice is kept even while a
            // single date or custom filter is active.
            dateSelectionModel.InclusiveDateTypeSelected = inclusiveDateTypeSelected;

            return DateMemberSelectionHelper.CalculateDateMembers(dateSelectionModel, dimension, expressionParser);
        }

        private void ConfigureInitialState(IEnumerable<Member> currentSelectedMembers)
        {
            var initialState = DateMemberSelectionHelper.ConfigureInitialState(currentSelectedMembers);
            // Assigns backing fields directly, so no change notifications are raised during
            // construction.
            dateTypeSelected = initialState.DateTypeSelected;

            switch (dateTypeSelected)
            {
                case DateMemberSelectionType.SingleDate:
                    StartDate = initialState.SingleDate;
                    break;

                case DateMemberSelectionType.InclusiveDateRange:
                    StartDate = initialState.StartDate;
                    EndDate = initialState.EndDate;
                    break;

                case DateMemberSelectionType.CustomFilter:
                    CustomFilterText = initialState.CustomFilterText;
                    break;

                default:
                    break;
            }

            inclusiveDateTypeSelected = initialState.InclusiveDateTypeSelected;
        }
    }
}
