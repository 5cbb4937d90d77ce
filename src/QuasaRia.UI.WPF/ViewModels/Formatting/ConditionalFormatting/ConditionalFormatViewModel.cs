/*
 * Edits one ConditionalFormat: which cells it applies to (member selections on dimensions, value
 * selections, or both, per SelectionMode) and the FormatStyle applied to them. The constructor
 * limits the choices to the allowed selection modes and the non-whitespace dimensions. It builds
 * label selection editors when the model has a MemberSelection and wraps any existing
 * ValueSelection. Most setters write through to the ConditionalFormat at once. The format style is
 * edited on a FormatStyleViewModel and only copied into the model by Save. Description
 * notifications are re-raised when the selection mode, the value selection type or a property of
 * the current value selection changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Olap.Reports.Formatting.Conditionals;
using System.Windows;
using QuasaRia.UI.WPF.Views.Formatting;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.UI.WPF.ViewModels.Selections.ValueSelections;
using System.Collections.ObjectModel;
using QuasaRia.Core.Extensions;
using QuasaRia.UI.WPF.ViewModels.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats;
using DataFormat = QuasaRia.Core.Olap.Reports.Formatting.DataFormats.DataFormat;
using QuasaRia.Core.Contracts;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.ConditionalFormatting
{
    public class ConditionalFormatViewModel : QuasaRiaViewModel
    {
        #region Properties

        #region Override Properties

        #endregion

        #region View Model Properties

        /// <summary>
        /// Set by the constructor; a default format cannot change its selection mode.
        /// </summary>
        protected bool isDefault = false;
        public bool IsDefault
        {
            get => isDefault;
            set
            {
                if (isDefault != value)
                {
                    isDefault = value;
                    RaisePropertyChanged(() => IsDefault);
                }
            }
        }

        public bool HasValueSelection => valueSelection != null;

        protected ValueSelectionViewModel valueSelection;
        /// <summary>
        /// The setter writes the wrapped ValueSelection into the model at once. The new value must
        /// not be null, since its ValueSelection is read.
        /// </summary>
        public ValueSelectionViewModel ValueSelection
        {
            get => valueSelection;
            set
            {
                if (valueSelection != value)
                {
                    valueSelection = value;
                    ConditionalFormat.ValueSelection = valueSelection.ValueSelection;
                    RaisePropertyChanged(() => ValueSelection);
                    RaisePropertyChanged(() => HasValueSelection);
                }
            }
        }

        protected SelectionViewModel labelSelection;

        public bool HasLabelSelection => labelSelection != null;

        /// <summary>
        /// SelectOnValues, SelectOnMembers and Description depend on the mode, so all of them are
        /// re-raised with it.
        /// </summary>
        public ConditionalFormatSelectionMode SelectionMode
        {
            get => ConditionalFormat.SelectionMode;
            set
            {
                if (SelectionMode != value)
                {
                    ConditionalFormat.SelectionMode = value;
                    RaisePropertyChanged(() => SelectionMode);
                    RaisePropertyChanged(() => SelectOnValues);
                    RaisePropertyChanged(() => SelectOnMembers);
                    RaisePropertyChanged(() => Description);
                }
            }
        }
        /// <summary>
        /// Example: a default format, or one allowed only a single mode, cannot switch modes.
        /// </summary>
        public bool CanChangeSelectionMode => !IsDefault && allowedSelectionModes.Count() > 1;

        /// <summary>
        /// Each instance gets a new GUID in id, so two conditional formats on screen never share
        /// this name.
        /// </summary>
        public string SelectionModeGroupName => "SelectionMode_" + id;

        public SelectionsViewModel LabelSelections { get; private set; }

        private AvailableValueSelectionTypeViewModel selectedValueSelectionType;

        public ObservableCollection<AvailableValueSelectionTypeViewModel> AvailableValueSelectionTypes { get; } = new ObservableCollection<AvailableValueSelectionTypeViewModel>();

        public bool HasMultipleSelectionModes => allowedSelectionModes.Count() > 1;

        /// <summary>
        /// MultipleDimensionMembersAndValues counts as both a value selection and a member
        /// selection.
        /// </summary>
        public bool SelectOnValues => SelectionMode == ConditionalFormatSelectionMode.MultipleDimensionMembersAndValues ||
            SelectionMode == ConditionalFormatSelectionMode.Values;

        public bool SelectOnMembers => SelectionMode == ConditionalFormatSelectionMode.SingleDimensionMembers ||
            SelectionMode == ConditionalFormatSelectionMode.MultipleDimensionMembers ||
            SelectionMode == ConditionalFormatSelectionMode.MultipleDimensionMembersAndValues;

        public bool CanSelectOnValues => allowedSelectionModes.Contains(ConditionalFormatSelectionMode.Values);

        public bool CanSelectOnSingleDimension => allowedSelectionModes.Contains(ConditionalFormatSelectionMode.SingleDimensionMembers);

        public bool CanSelectOnMultipleDimensions => allowedSelectionModes.Contains(ConditionalFormatSelectionMode.MultipleDimensionMembers);

        public bool CanSelectOnWhitespaceMember => allowedSelectionModes.Contains(ConditionalFormatSelectionMode.WhitespaceMember);

        public bool CanSelectOnMultipleDimensionsAndValues => allowedSelectionModes.Contains(ConditionalFormatSelectionMode.MultipleDimensionMembersAndValues);

        public FormatStyleViewModel FormatStyle { get; private set; }

        #endregion

        #region Model Properties

        private string id = Guid.NewGuid().ToString();

        /// <summary>
        /// Holds the dimensions given to the constructor minus any WhitespaceDimension.
        /// </summary>
        private IEnumerable<Dimension> dimensionsForLabelSelection;

        private IEnumerable<ConditionalFormatSelectionMode> allowedSelectionModes;

        public ConditionalFormat ConditionalFormat { get; private set; }

        public string Description
        {
            get => ConditionalFormat.Description;
            set
            {
                if (Description != value)
                {
                    ConditionalFormat.Description = value;
                    RaisePropertyChanged(() => Description);
                }
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Choosing a type creates a fresh selection of value.Type through its parameterless
        /// constructor, so value must be non-null and its Type must have such a constructor. The
        /// old selection is unsubscribed before it is replaced, so it stops raising Description
        /// changes. When both the old and the new selection are SingleValueSelectionViewModel, the
        /// entered Value is carried over; otherwise it is lost.
        /// </summary>
        public AvailableValueSelectionTypeViewModel SelectedValueSelectionType
        {
            get => selectedValueSelectionType;
            set
            {
                if (selectedValueSelectionType != value)
                {
                    selectedValueSelectionType = value;

                    if (ValueSelection != null)
                        ValueSelection.PropertyChanged -= OnValueSelectionPropertyChanged;

                    var current = ValueSelection as SingleValueSelectionViewModel;

                    // Goes through the ValueSelection setter, which also writes the new selection
                    // into ConditionalFormat.
                    ValueSelection = (ValueSelectionViewModel)Activator.CreateInstance(value.Type);
                    ValueSelection.PropertyChanged += OnValueSelectionPropertyChanged;

                    if (current != null)
                    {
                        if (ValueSelection is SingleValueSelectionViewModel new_s)
                        {
                            new_s.Value = current.Value;
                        }
                    }
                    RaisePropertyChanged(() => Description);
                }
            }
        }

        public RelayCommand EditFormatStyleCommand { get; private set; }

        #endregion

        #endregion

        #region Constructors
        /// <summary>
        /// dimensionsForLabelSelection and availableValueSelectionTypes are enumerated without a
        /// null check, so they must be non-null as well.
        /// </summary>
        public ConditionalFormatViewModel(
            ConditionalFormat conditionalFormat,
            bool isDefault,
            OlapReport report,
            IEnumerable<DataFormat> availableDataFormatCategories,
            IEnumerable<AvailableValueSelectionTypeViewModel> availableValueSelectionTypes,
            IEnumerable<Dimension> dimensionsForLabelSelection,
            IEnumerable<ConditionalFormatSelectionMode> allowedSelectionModes)
        {
            Contract.RequiresNotNull(conditionalFormat, nameof(conditionalFormat));
            Contract.RequiresNotNull(report, nameof(report));
            Contract.RequiresNotNull(allowedSelectionModes, nameof(allowedSelectionModes));
            Contract.Requires<ArgumentException>(allowedSelectionModes.Any(), "There must be at least one selection mode.");

            ConditionalFormat = conditionalFormat;
            this.isDefault = isDefault;
            var whitespaceDims = dimensionsForLabelSelection.OfType<WhitespaceDimension>();
            // Whitespace dimensions are never offered for label selection.
            this.dimensionsForLabelSelection = dimensionsForLabelSelection.Except(whitespaceDims);
            this.allowedSelectionModes = allowedSelectionModes;

            // The last argument is the negation of isDefault.
            FormatStyle = new FormatStyleViewModel(conditionalFormat.FormatStyle, availableDataFormatCategories, report, !isDefault);

            if (conditionalFormat.MemberSelection != null)
            {
                labelSelection = SelectionViewModel.Create(
                    conditionalFormat.MemberSelection,
                    report,
                    QuasaRia.Core.Controls.ControlType.Business,
                    null);

                // Restricts the label selection to the filtered dimensions.
                labelSelection.UpdateAvailableDimensions(this.dimensionsForLabelSelection);

                if (labelSelection is CompoundSelectionViewModel compound)
                    compound.IsRoot = true;

                // Variables and selection order are locked in this editor.
                LabelSelections = new SelectionsViewModel(report, true, false)
                {
                    CanEditVariables = false,
                    CanModifySelectionOrder = false,
                };

                LabelSelections.Selections.Add(labelSelection);
            }

            availableValueSelectionTypes.ForEach(AvailableValueSelectionTypes.Add);

            if (conditionalFormat.ValueSelection != null)
            {
                // The field is set directly rather than through the setter, so nothing is written
                // back to the model during construction.
                valueSelection = ValueSelectionViewModel.Create(conditionalFormat.ValueSelection);
                var valueSelectionType = valueSelection.GetType();

                // Null when the selection's type is not among the available types.
                selectedValueSelectionType = AvailableValueSelectionTypes.FirstOrDefault(t => t.Type == valueSelectionType);
                valueSelection.PropertyChanged += OnValueSelectionPropertyChanged;
            }

            EditFormatStyleCommand = new RelayCommand(
                "Edit Format Style",
                new ClaimTypes().Unsecured,
                p => EditFormatStyle(),
                null);
        }
        #endregion

        #region Methods

        public void Save()
        {
            // Saves the style view model, then copies its FormatStyle into the model; without
            // this, style edits never reach ConditionalFormat.
            FormatStyle.Save();
            ConditionalFormat.FormatStyle = FormatStyle.FormatStyle;
        }

        private void OnValueSelectionPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(() => Description);
        }

        private void EditFormatStyle()
        {
            // Edits happen on a clone, so cancelling the dialog leaves the current FormatStyle
            // untouched.
            var clone = (FormatStyleViewModel)FormatStyle.Clone();

            var view = IocContainer.Instance.Get<FormatStyleView>();
            view.FormatStyle = clone;
            var factory = IocContainer.Instance.Get<UIFactory>();
            // Only a true result saves the clone and makes it the current FormatStyle; it reaches
            // ConditionalFormat on the next Save.
            if (factory.ShowModalView(view, "Edit Format Style", 900, 600, false))
            {
                view.FormatStyle.Save();
                FormatStyle = view.FormatStyle;
            }
        } 
        #endregion
    }
}
