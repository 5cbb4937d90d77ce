/*
 * Base view model for date bucketing dimensions. It keeps the related date dimension and the
 * starting point that buckets count from, which is one of today, the report's as-of date or a
 * fixed date. Changing RelatedDimension, StartDateMemberType or StartingDate writes a matching
 * starting member into the model dimension and then calls the abstract RecalculateRanges that
 * subclasses implement. Member add, remove and move operations keep the view Members collection
 * and the model dimension in the same order, and each ends with RecalculateRanges. A missing
 * related dimension is reported through Error, the indexer and Validate.
 */
#nullable enable

using QuasaRia.Core.Extensions; 
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap;
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Olap.Elements.Dimensions;
using System.Collections.ObjectModel;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Views.Generic.Dimensions;
using QuasaRia.Core.Validation;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing.Dates;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Dimensions.Lookups;
using QuasaRia.Core.Olap.Elements.Members.Data.Values.Dates;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Members.Bucketing;
using QuasaRia.Core.CommonInterfaces;

namespace QuasaRia.UI.WPF.ViewModels.Bucketing.Dates
{
    public abstract class CommonDateBucketingDimensionViewModel : BucketingDimensionViewModel
    {
        /// <summary>
        /// Fallback used when the model's starting member carries no DateTime value.
        /// </summary>
        protected DateTime startingDate = DateTime.Today;
        protected StartingDateMemberType startingDateMemberType;
        protected DimensionViewModel? relatedDimension;
        protected OlapReport report;

        /// <summary>
        /// Same object that is handed to the base constructor, kept through the interface for its
        /// starting date, related dimension and member operations.
        /// </summary>
        private ICommonDateBucketingDimension dimension;
        private bool reportHasAsOfDate;

        public abstract void RecalculateRanges();

        public DateTime StartingDate
        {
            get { return startingDate; }
            set
            {
                // Setting a date switches the mode to FixedDateMember. The model's starting member
                // becomes a non-database member built from that date on the related dimension, and
                // it is null when there is no related dimension. StartDateMemberType is raised as
                // well because the mode may have changed without its setter running.
                if (StartingDate != value)
                {
                    startingDate = value;
                    // The field is written directly, bypassing the property setter and its
                    // UpdateStartingDate call, because the model member is assigned on the next
                    // line.
                    startingDateMemberType = StartingDateMemberType.FixedDateMember;
                    dimension.StartingDate = relatedDimension?.Dimension.CreateNonDatabaseMember(new Core.Data.Variant(startingDate), new Core.Data.Variant(startingDate));
                    RecalculateRanges();
                    RaisePropertyChanged(() => StartingDate);
                    RaisePropertyChanged(() => StartDateMemberType);
                }
            }
        }

        public StartingDateMemberType StartDateMemberType
        {
            get { return startingDateMemberType; }
            set
            {
                if (startingDateMemberType != value)
                {
                    startingDateMemberType = value;
                    // The model's starting member must be replaced before RecalculateRanges, or
                    // the ranges would be computed from the old start. IsFixedDate is raised
                    // because it is derived from this value.
                    UpdateStartingDate();
                    RecalculateRanges();
                    RaisePropertyChanged(() => StartDateMemberType);
                    RaisePropertyChanged(() => IsFixedDate);
                }
            }
        }

        public bool IsFixedDate => startingDateMemberType == StartingDateMemberType.FixedDateMember;

        public bool FixedDateEditableInSelections
        {
            get { return dimension.FixedDateEditableInSelections; }
            set
            {
                if (FixedDateEditableInSelections != value)
                {
                    dimension.FixedDateEditableInSelections = value;
                    RaisePropertyChanged(() => FixedDateEditableInSelections);
                }
            }
        }

        public DimensionViewModel? RelatedDimension
        {
            get { return relatedDimension; }
            set
            {
                // The message and error notifications are recomputed on every assignment, even
                // when the dimension does not change.
                RelatedDimensionValidationMessage = value?.Dimension == null ? "Related dimension is missing." : null;
                RaisePropertyChanged(() => RelatedDimensionValidationMessage);
                RaisePropertyChanged(() => Error);
                RaisePropertyChanged(() => HasError);
                // Values are compared by their underlying Dimension, not by view model instance.
                // Assigning a fresh view model that wraps the current dimension therefore leaves
                // the field, the model and the ranges untouched.
                if (relatedDimension?.Dimension != value?.Dimension)
                {
                    dimension.RelatedDimension = value?.Dimension;
                    relatedDimension = value;
                    RaisePropertyChanged(() => RelatedDimension);
                    // The field and the model's RelatedDimension are set first because
                    // UpdateStartingDate reads RelatedDimension to build the starting member.
                    UpdateStartingDate();
                    RecalculateRanges();
                }
            }
        }

        public string? RelatedDimensionValidationMessage { get; protected set; }

        public RelayCommand SelectRelatedDimensionCommand { get; private set; }

        /// <summary>
        /// Combines the base error text with the related-dimension message, separated by
        /// Environment.NewLine.
        /// </summary>
        public override string Error => new string?[] { base.Error, RelatedDimensionValidationMessage }.JoinNonNullOrWhitespace(Environment.NewLine);

        public override string? this[string? columnName]
        {
            get
            {
                string? errorMessage = base[columnName];
                // For the RelatedDimension column the base result is replaced, not combined.
                if (columnName == "RelatedDimension") errorMessage = RelatedDimensionValidationMessage;
                return errorMessage;
            }
        }

        public bool ReportHasAsOfDate
        {
            get => reportHasAsOfDate;
            set
            {
                if (reportHasAsOfDate == value) return;
                reportHasAsOfDate = value;
                RaisePropertyChanged(() => ReportHasAsOfDate);
            }
        }

        public CommonDateBucketingDimensionViewModel(ICommonDateBucketingDimension dimension, OlapReport report)
            : base((Core.Olap.Elements.Dimensions.Bucketing.BucketingDimension)dimension, report)
        {
            Contract.RequiresNotNull(report, "report");

            this.dimension = dimension;
            this.report = report;
            // Without a model related dimension the field stays null, and Validate reports it as
            // an error.
            if (dimension.RelatedDimension != null)
            {
                relatedDimension = DimensionViewModel.Create(dimension.RelatedDimension);
            }

            // The mode is inferred from the runtime type of the model's starting member. Any
            // member other than TodayMember or AsOfDateMember counts as fixed. Its date is read
            // only when its code value is a DateTime variant, and a null member or any other type
            // falls back to today.
            if (dimension.StartingDate is TodayMember)
            {
                startingDateMemberType = StartingDateMemberType.TodayMember;
            }
            else if (dimension.StartingDate is AsOfDateMember)
            {
                startingDateMemberType = StartingDateMemberType.AsOfDateMember;
            }
            else
            {
                startingDateMemberType = StartingDateMemberType.FixedDateMember;
                if (dimension.StartingDate?.CodeValue.DataType == Core.Data.VariantType.DateTime)
                {
                    startingDate = dimension.StartingDate.CodeValue.GetValueAsDateTime();
                }
                else
                {
                    startingDate = DateTime.Today;
                }
            }

            SelectRelatedDimensionCommand = new RelayCommand("Select Related Dimension", new ClaimTypes().Unsecured, p => SelectRelatedDimension());
            // ReportHasAsOfDate is captured once here. It is true only when the variables plugin
            // exists and returns an as-of member.
            VariablesPlugin? variablesPlugin = report.PluginManager.GetIfExists<VariablesPlugin>();
            ReportHasAsOfDate = variablesPlugin?.AsOfDateMember() != null;
        }

        public override IEnumerable<ValidationMessage> Validate()
        {
            // The missing related-dimension error is listed before the base class messages.
            List<ValidationMessage> result = new List<ValidationMessage>();
            ExecuteSafely(() =>
            {
                if (RelatedDimension == null)
                {
                    result.Add(new ValidationMessage()
                    {
                        Level = Core.Validation.ValidationLevel.Error,
                        Message = "The date bucketing dimension is missing the related date dimension.",
                        ValidatedObject = this
                    });
                }
                result.AddRange(base.Validate());
            });
            return result.AsEnumerable();
        }

        /// <summary>
        /// Returns true only when the modal dialog is confirmed. The dialog lists the report's
        /// data, lookup, measures and attribute dimensions, each filtered to DateTime-sourced
        /// dimensions, with view models left empty by the filter dropped. It also lists curated
        /// Date dimensions ordered by caption.
        /// </summary>
        public bool SelectRelatedDimension()
        {
            bool result = false;
            ExecuteSafely(() => {
                using (new QuasaRiaWaitCursor())
                {
                    DimensionTreeView view = Core.IoC.IocContainer.Instance.Get<DimensionTreeView>();
                    view.MinHeight = 500;
                    view.MinWidth = 300;
                    IEnumerable<Dimension>? dimensions = report.AvailableDimensions()
                        .Where(d => d is DataDimension || d is LookupDimension || d is MeasuresDimension || d is AttributeDimension);
                    Func<Dimension, bool>? filter = d => d.DataSourceDataType == typeof(DateTime);
                    IEnumerable<DimensionViewModel>? availableDimensions = dimensions.Select(d => DimensionViewModel.Create(d, false, filter));
                    view.AvailableDimensions = new ObservableCollection<DimensionViewModel>(
                        availableDimensions.Where(vm => !vm.Empty));
                    List<DimensionViewModel> curatedDimensions = report.PluginManager.Get<CuratedDimensionsPlugin>().CuratedDimensions.Where(d => d.VariantType == Core.Data.VariantType.Date)
                        .OrderBy(d => d.Caption).Select(d => DimensionViewModel.Create(d)).ToList();
                    view.CuratedDimensions = new ObservableCollection<DimensionViewModel>(curatedDimensions);
                    QuasaRiaViewModel.ValidateDelegate validateDimensions = () =>
                    {
                        List<ValidationMessage> messages = new();
                        // A null selection yields null here, which differs from typeof(DateTime),
                        // so it also produces the info message.
                        if (view.SelectedDimension?.Dimension.DataSourceDataType != typeof(DateTime))
                        {
                            messages.Add(new ValidationMessage()
                            {
                                Level = Core.Validation.ValidationLevel.Info,
                                Message = "Please select a date field."
                            });
                        }

                        return messages;
                    };
                    if (Core.IoC.IocContainer.Instance.Get<UIFactory>().ShowModalView(view, "Select Field For Bucketing", validateDimensions))
                    {
                        // Assigning through the property runs validation, the model update,
                        // UpdateStartingDate and the range recalculation.
                        RelatedDimension = DimensionViewModel.Create(view.SelectedDimension.Dimension);
                        result = true;
                    }
                }
            });
            return result;
        }
        public override void Save()
        {
            ExecuteSafely(() =>
            {
                base.Save();
                // The related dimension is written to the model after base.Save.
                dimension.RelatedDimension = RelatedDimension?.Dimension;
            });
        }

        protected void MemberPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            ExecuteSafely(() =>
            {
                ICommonDateBucketMemberViewModel member = (ICommonDateBucketMemberViewModel)sender!;
                // Only DaysInBucket changes trigger recalculation, and all other property changes
                // are ignored. The cast throws if the sender does not implement
                // ICommonDateBucketMemberViewModel.
                if (e.PropertyName == nameof(ICommonDateBucketMemberViewModel.DaysInBucket))
                {
                    RecalculateRanges();
                }
            });
        }

        protected override void MoveMemberUp()
        {
            ExecuteSafely(() =>
            {
                // The selected member is captured before the base move, so the same member is
                // moved in the model afterwards. This assumes a member is selected.
                BucketMemberViewModel member = SelectedMember!;
                base.MoveMemberUp();
                dimension.MoveMemberUp(member.Member);
                RecalculateRanges();
            });
        }

        protected override void MoveMemberDown()
        {
            ExecuteSafely(() =>
            {
                // Same order as moving up: capture the selection, move the view row, move the
                // model member, then recalculate.
                BucketMemberViewModel member = SelectedMember!;
                base.MoveMemberDown();
                dimension.MoveMemberDown(member.Member);
                RecalculateRanges();
            });
        }

        protected void UpdateStartingDate()
        {
            ExecuteSafely(() =>
            {
                // With no related dimension nothing happens, and the model's starting member is
                // left as it was.
                if (RelatedDimension != null)
                {
                    if (startingDateMemberType == StartingDateMemberType.TodayMember)
                    {
                        dimension.StartingDate = DateVariableMember.Get<TodayMember>(RelatedDimension.Dimension);
                    }
                    else if (startingDateMemberType == StartingDateMemberType.AsOfDateMember)
                    {
                        dimension.StartingDate = GetAsOfDate();
                    }
                    else
                    {
                        dimension.StartingDate = RelatedDimension.Dimension.CreateNonDatabaseMember(new Core.Data.Variant(startingDate), new Core.Data.Variant(startingDate));
                    }
                }
            });
        }

        /// <summary>
        /// Requires RelatedDimension to be set. It fills the related dimension's as-of variable
        /// with the report's as-of date. When the plugin or its member is absent, it uses
        /// DateTime.Now, which carries the time of day, unlike DateTime.Today.
        /// </summary>
        protected DateVariableMember GetAsOfDate()
        {
            DateVariableMember asOfVariable = DateVariableMember.Get<AsOfDateMember>(RelatedDimension!.Dimension);
            AsOfDateVariableMember? asOfDateVariableMember = report.PluginManager.GetIfExists<VariablesPlugin>()?.AsOfDateMember();
            if (asOfDateVariableMember == null)
            {
                asOfVariable.Value = DateTime.Now;
            }
            else
            {
                asOfVariable.Value = asOfDateVariableMember.AsOfDate;
            }
            return asOfVariable;
        }

        protected void GenerateUniqueNameForNewMember(BucketMember member)
        {
            // The existing member names are passed in so the auto-numbered name can be
            // distinguished from them.
            IEnumerable<string>? memberNames = Members.Select(m => NameUtils.ToName(m.Member.UniqueName));
            string newName = "NewMember".GenerateAutoNumberedName(memberNames, int.MaxValue);
            // Without a dimension unique name, the bare bracketed name is used. Otherwise the name
            // is derived as a child of the dimension's unique name.
            if (string.IsNullOrWhiteSpace(dimension.UniqueName))
            {
                member.UniqueName = NameUtils.EnsureSquareBrackets(newName);
            }
            else
            {
                member.UniqueName = dimension.CreateChildUniqueName(newName);
            }
        }

        protected override void RemoveMember(object parameter)
        {
            ExecuteSafely(() =>
            {
                // The row is unsubscribed after base removal so that it can no longer trigger
                // recalculation. It is then removed from the model before ranges are recomputed.
                base.RemoveMember(parameter);
                BucketMemberViewModel member = (BucketMemberViewModel)parameter;
                member.PropertyChanged -= MemberPropertyChanged;
                dimension.RemoveMember(member.Member);
                RecalculateRanges();
            });
        }

        protected virtual void AddNewMember(BucketMemberViewModel viewModel)
        {
            // The name is generated while the new row is not yet in Members, so it is compared
            // only against the existing members. The model gets the member before
            // RecalculateRanges computes its range.
            GenerateUniqueNameForNewMember(viewModel.Member);
            viewModel.PropertyChanged += MemberPropertyChanged;
            Members.Add(viewModel);
            SelectedMember = viewModel;
            dimension.AddMember(viewModel.Member);
            RecalculateRanges();
        }
    }
}
