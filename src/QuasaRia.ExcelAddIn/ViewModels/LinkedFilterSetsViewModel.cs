/*
 * Serves as the top-level view-model for a workbook's linked filter sets. Initialise builds one
 * linkable filter for each single-dimension selection in each report. It then builds one
 * LinkedFilterSetViewModel per existing set, ordered by lower-cased name, each holding its own
 * clones of those filters, and selects the first. The Add and Delete commands change the
 * collection, and every set reads the shared options through its parent reference.
 * LinkedFilterSetsResult gathers each set's model, Validate concatenates the per-set messages, and
 * ValidationSelection selects the set a message points to.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Validation;
using QuasaRia.Excel.AddIn.Models.LinkedFilters;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels;

namespace QuasaRia.Excel.AddIn.ViewModels
{
    public class LinkedFilterSetsViewModel : QuasaRiaViewModel
    {
        #region Instance Fields

        /// <summary>
        /// This is the template list that AddLinkedFilterSet clones from, so Initialise must run
        /// before a set is added.
        /// </summary>
        private List<LinkableFilterViewModel> linkableFilterViewModels;
        private LinkedFilterSetViewModel selectedLinkedFilterSet;

        #endregion

        #region Instance Constructors

        public LinkedFilterSetsViewModel()
        {
            // Both commands are registered with the Unsecured claim type.
            var securityClaimTypes = new ClaimTypes();
            DeleteLinkedFilterSetCommand = new RelayCommand("Delete Linked Filter Set", securityClaimTypes.Unsecured,
                p =>
                {
                    DeleteLinkedFilterSet(p);
                });
            AddLinkedFilterSetCommand = new RelayCommand("Add Linked Filter Set", securityClaimTypes.Unsecured,
                p =>
                {
                    AddLinkedFilterSet();
                });
        }

        #endregion

        #region Instance Properties

        public RelayCommand DeleteLinkedFilterSetCommand { get; private set; }

        public RelayCommand AddLinkedFilterSetCommand { get; private set; }

        public LinkedFilterSetViewModel SelectedLinkedFilterSetViewModel
        {
            get => selectedLinkedFilterSet;
            set
            {
                if (selectedLinkedFilterSet != value)
                {
                    selectedLinkedFilterSet = value;
                    // Availability is recomputed on selection because other sets may have linked
                    // or unlinked filters since this set last checked.
                    selectedLinkedFilterSet?.AbleLinkableFilterViewModels();
                    RaisePropertyChanged(() => SelectedLinkedFilterSetViewModel);
                    RaisePropertyChanged(() => HasSelectedLinkedFilterSet);
                }
            }
        }

        public bool HasSelectedLinkedFilterSet => SelectedLinkedFilterSetViewModel != null;

        public bool ShowHiddenFilters { get; set; }

        /// <summary>
        /// This is a plain auto-property; recomputation and notification happen in
        /// LinkedFilterSetViewModel's setter.
        /// </summary>
        public bool MultipleFiltersPerReport { get; set; }

        public ObservableCollection<LinkedFilterSetViewModel> LinkedFilterSetViewModels { get; } = new ObservableCollection<LinkedFilterSetViewModel>();

        #endregion

        #region Instance Methods

        public void Initialise(ExcelWorkbookViewModel workbookViewModel)
        {
            linkableFilterViewModels = CreateLinkableFilterViewModels(workbookViewModel);
            LinkedFilterSetViewModels.Clear();
            // Sets are ordered case-insensitively through ToLower, so "budget" sorts next to
            // "Budget".
            foreach (var linkedFilterSet in workbookViewModel.LinkedFilterSets.OrderBy(lfs => lfs.Name.ToLower()))
            {
                // At construction, each set sees only the sets added before it, so its isUsed
                // check can miss later sets. Selecting a set reruns the check against the full
                // collection.
                var linkedFilterSetViewModel = new LinkedFilterSetViewModel(linkedFilterSet, linkableFilterViewModels, this);
                LinkedFilterSetViewModels.Add(linkedFilterSetViewModel);
            }
            if (LinkedFilterSetViewModels.Any())
                SelectedLinkedFilterSetViewModel = LinkedFilterSetViewModels.First();
        }

        private List<LinkableFilterViewModel> CreateLinkableFilterViewModels(ExcelWorkbookViewModel workbookViewModel)
        {
            var modelList = new List<LinkableFilterViewModel>();

            foreach (var excelReportViewModel in workbookViewModel.Reports)
            {
                var worksheet = excelReportViewModel.Worksheet.Resource;
                foreach (var selectionViewModel in excelReportViewModel.SelectionsViewModel.Selections)
                {
                    // Selections over zero or several dimensions are skipped; only
                    // single-dimension selections become linkable filters.
                    if (selectionViewModel.Selection.Dimensions.Count() == 1)
                    {
                        var dimension = selectionViewModel.Selection.Dimensions.First();
                        var model = new LinkableFilterViewModel
                        {
                            Worksheet = worksheet,
                            Dimension = dimension,
                            SelectionViewModel = selectionViewModel
                        };
                        modelList.Add(model);
                    }
                }
            }

            return modelList;
        }

        private void AddLinkedFilterSet()
        {
            // A new set gets the name "Unnamed", and PreviousAutoName is set to match. Its first
            // linked filter therefore renames it. The new set is not selected automatically.
            var linkedFilterSetViewModel = new LinkedFilterSetViewModel(linkableFilterViewModels, this)
            {
                Name = "Unnamed"
            };
            linkedFilterSetViewModel.PreviousAutoName = linkedFilterSetViewModel.Name;
            LinkedFilterSetViewModels.Add(linkedFilterSetViewModel);
        }

        private void DeleteLinkedFilterSet(object p)
        {
            // The command parameter must be a LinkedFilterSetViewModel, or the cast throws.
            // Removing an item that is not in the collection changes nothing.
            var linkedFilterSetViewModel = (LinkedFilterSetViewModel)p;
            LinkedFilterSetViewModels.Remove(linkedFilterSetViewModel);
        }

        /// <summary>
        /// Returns each set's LinkedFilterSet object, in the current collection order.
        /// </summary>
        public LinkedFilterSets LinkedFilterSetsResult()
        {
            var linkedFilterSets = new LinkedFilterSets();
            foreach (var linkedFilterSetViewModel in LinkedFilterSetViewModels)
                linkedFilterSets.Add(linkedFilterSetViewModel.LinkedFilterSet);
            return linkedFilterSets;
        }

        public IEnumerable<ValidationMessage> Validate()
        {
            var validationMessages = new List<ValidationMessage>();
            foreach (var linkedFilterSetViewModel in LinkedFilterSetViewModels)
                validationMessages.AddRange(linkedFilterSetViewModel.Validate());
            return validationMessages;
        }

        /// <summary>
        /// A message whose ValidatedObject is not one of these sets, including null, clears the
        /// selection, and HasSelectedLinkedFilterSet becomes false.
        /// </summary>
        public void ValidationSelection(ValidationMessage vm)
        {
            var validated = vm.ValidatedObject as LinkedFilterSetViewModel;
            SelectedLinkedFilterSetViewModel = LinkedFilterSetViewModels.FirstOrDefault(lfsvm => lfsvm == validated);
        }

        #endregion
    }
}
