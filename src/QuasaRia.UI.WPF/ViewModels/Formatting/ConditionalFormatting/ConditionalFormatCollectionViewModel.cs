/*
 * Edits the conditional formats of an IHasConditionalFormats owner as a list of
 * ConditionalFormatViewModel entries built from clones, so the owner stays unchanged until Save.
 * Initialize must run after construction and before any command: it stores the owner, report, data
 * formats and dimensions that every later add reuses, and decides whether value-based selection is
 * allowed. The commands add, remove and reorder entries in ConditionalOverrides. Save has each
 * entry write back its edits, then replaces the owner's whole list in the current collection
 * order.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.Conditionals;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats;
using QuasaRia.Core.Olap.Reports.Formatting.Rows.Conditionals;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels.Formatting.DataFormats;
using QuasaRia.UI.WPF.ViewModels.Selections.ValueSelections;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using static QuasaRia.Core.Contracts.Contract;
using QuasaRia.Core.Olap.Reports.Formatting.Rows;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Security.ClaimTypes;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.ConditionalFormatting
{
    public class ConditionalFormatCollectionViewModel : QuasaRiaViewModel
    {
        /// <summary>
        /// Set only by Initialize, from the owner's allowed selection modes; it gates
        /// AddNegativeValuesOverrideCommand and which value selection types entries get.
        /// </summary>
        bool canSelectOnValues;
        ConditionalFormatViewModel selectedConditionalFormat;
        OlapReport report;
        IEnumerable<DataFormat> availableDataFormats;
        IEnumerable<Dimension> dimensionsForLabelSelection;
        IEnumerable<AvailableValueSelectionTypeViewModel> availableValueSelectionTypes;
        /// <summary>
        /// The owner whose list Save replaces; it is null until Initialize runs.
        /// </summary>
        IHasConditionalFormats format;

        public ObservableCollection<ConditionalFormatViewModel> ConditionalOverrides { get; } = new ObservableCollection<ConditionalFormatViewModel>();

        public ConditionalFormatViewModel SelectedConditionalOverride
        {
            get
            {
                return this.selectedConditionalFormat;
            }
            set
            {
                if (this.selectedConditionalFormat != value)
                {
                    this.selectedConditionalFormat = value;
                    RaisePropertyChanged(() => this.SelectedConditionalOverride);
                    // HasSelectedConditionalOverride is derived from the same field, so it is
                    // raised with it.
                    RaisePropertyChanged(() => this.HasSelectedConditionalOverride);
                }
            }
        }
        public bool HasSelectedConditionalOverride
        {
            get
            {
                return this.selectedConditionalFormat != null;
            }
        }
        public bool CanSelectOnValues
        {
            get
            {
                return canSelectOnValues;
            }
            set
            {
                if (this.canSelectOnValues != value)
                {
                    this.canSelectOnValues = value;
                    RaisePropertyChanged(() => this.CanSelectOnValues);
                }
            }
        }

        public RelayCommand DeleteCommand { get; private set; }
        public RelayCommand MoveUpCommand { get; private set; }
        public RelayCommand MoveDownCommand { get; private set; }
        public RelayCommand AddNegativeValuesOverrideCommand { get; private set; }
        public RelayCommand AddBlankOverrideCommand { get; private set; }

        public ConditionalFormatCollectionViewModel()
        {
            ClaimTypes claimTypes = new ClaimTypes();

            // The entry to remove comes in as the command parameter, not from the selection, and
            // this command has no can-execute check.
            DeleteCommand = new RelayCommand("Remove", claimTypes.Unsecured, p => RemoveConditionalOverride(p));
            MoveUpCommand = new RelayCommand("Move Up", claimTypes.Unsecured, p => MoveSelectedItemUp(), p => this.SelectedConditionalOverride != null);
            MoveDownCommand = new RelayCommand("Move Down", claimTypes.Unsecured, p => MoveSelectedItemDown(), p => this.SelectedConditionalOverride != null);
            // A negatives override is only offered when the owner allows selecting on values.
            AddNegativeValuesOverrideCommand = new RelayCommand("Add Negative Values Override", claimTypes.Unsecured, p => AddNegativeValuesOverride(), p => this.CanSelectOnValues);
            AddBlankOverrideCommand = new RelayCommand("Add Override", claimTypes.Unsecured, p => AddBlankOverride());
        }

        public void Initialize(IHasConditionalFormats format, OlapReport report, IEnumerable<DataFormat> availableDataFormats, IEnumerable<Dimension> dimensionsForLabelSelection)
        {
            Contract.RequiresNotNull(format, "format");
            Contract.RequiresNotNull(report, "report");
            Contract.RequiresNotNull(availableDataFormats, "availableDataFormats");
            Contract.RequiresNotNull(dimensionsForLabelSelection, "dimensionsForLabelSelection");

            this.format = format;
            this.report = report;
            this.availableDataFormats = availableDataFormats;
            this.dimensionsForLabelSelection = dimensionsForLabelSelection;

            // The value selection types are built once here and shared by every entry, including
            // ones added later by the commands.
            var allowedSelectionModes = format.AllowedSelectionModes;
            this.CanSelectOnValues = allowedSelectionModes.Contains(ConditionalFormatSelectionMode.Values);
            this.availableValueSelectionTypes = ValueSelectionViewModel.ValueSelectionTypes(this.CanSelectOnValues);

            foreach (ConditionalFormat conditionalFormat in format.ConditionalFormats)
            {
                // Each entry works on a clone, so edits reach the owner only through Save's
                // ReplaceConditionalFormats.
                ConditionalFormat clonedConditionalFormat = conditionalFormat.Clone() as ConditionalFormat;
                var conditionalFormatViewModel = new ConditionalFormatViewModel(clonedConditionalFormat, false, report, availableDataFormats, availableValueSelectionTypes, dimensionsForLabelSelection, format.AllowedSelectionModes);
                this.ConditionalOverrides.Add(conditionalFormatViewModel);
            }

            // Null when the owner has no conditional formats, which disables the move commands
            // until something is selected.
            this.SelectedConditionalOverride = this.ConditionalOverrides.FirstOrDefault();
        }

        public void Save()
        {
            List<ConditionalFormat> conditionalFormats = new List<ConditionalFormat>();
            // Collection order becomes the owner's order, so MoveUp and MoveDown decide
            // precedence; removing every entry passes an empty list.
            foreach (ConditionalFormatViewModel conditionalOverride in this.ConditionalOverrides)
            {
                // Each entry must push its edits into its ConditionalFormat before that format is
                // collected.
                conditionalOverride.Save();
                conditionalFormats.Add(conditionalOverride.ConditionalFormat);
            }

            this.format.ReplaceConditionalFormats(conditionalFormats);
        }

        private void RemoveConditionalOverride(object parameter)
        {
            // A null parameter casts to null and removes nothing; any other non-entry type throws
            // InvalidCastException.
            var conditionalFormatViewModel = (ConditionalFormatViewModel)parameter;
            this.ConditionalOverrides.Remove(conditionalFormatViewModel);
        }

        private void MoveSelectedItemUp()
        {
            // Only the selected entry is passed to the MoveUp extension, wrapped in a one-element
            // array.
            this.ConditionalOverrides.MoveUp(new ConditionalFormatViewModel[] { this.SelectedConditionalOverride });
        }

        private void MoveSelectedItemDown()
        {
            this.ConditionalOverrides.MoveDown(new ConditionalFormatViewModel[] { this.SelectedConditionalOverride });
        }

        private void AddNegativeValuesOverride()
        {
            // The owner and the label dimensions seed a negatives-in-red format, which is appended
            // at the end of the list.
            var negativesOverride = new ConditionalFormatViewModel(
                ConditionalFormat.CreateNegativesInRedConditionalFormat(this.format, this.dimensionsForLabelSelection), 
                false, report, availableDataFormats, availableValueSelectionTypes, dimensionsForLabelSelection, format.AllowedSelectionModes);

            this.ConditionalOverrides.Add(negativesOverride);
        }

        private void AddBlankOverride()
        {
            ConditionalFormat newOverride = null;
            // With no selection the owner creates a fresh format; otherwise the selected entry's
            // ConditionalFormat is cloned, and either way the new entry goes to the end, not after
            // the selection.
            if (this.SelectedConditionalOverride == null)
            {
                newOverride = this.format.CreateConditionalFormat(this.dimensionsForLabelSelection);
            }
            else
            {
                newOverride = (ConditionalFormat)this.SelectedConditionalOverride.ConditionalFormat.Clone();
            }

            var newOverrideViewModel = new ConditionalFormatViewModel(newOverride, false, report, availableDataFormats, availableValueSelectionTypes, dimensionsForLabelSelection, format.AllowedSelectionModes);

            this.ConditionalOverrides.Add(newOverrideViewModel);
        }
    }
}
