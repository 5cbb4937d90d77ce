/*
 * Edits one linked filter set. It wraps a LinkedFilterSet model and keeps its own clones of every
 * linkable filter, whose IsLinked flags mirror the model's LinkedFilters. When a filter is
 * switched on or off, AddFilter or RemoveFilter updates the model, the FilterNames text and
 * possibly the automatic name. AbleLinkableFilterViewModels then decides, for each unlinked
 * filter, whether it may join. The options ShowHiddenFilters and MultipleFiltersPerReport are
 * stored on the parent LinkedFilterSetsViewModel, so the parent must be set before filters are
 * initialised.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using QuasaRia.Core.Collections;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Validation;
using QuasaRia.Excel.AddIn.Models.LinkedFilters;
using QuasaRia.UI.WPF.ViewModels;

namespace QuasaRia.Excel.AddIn.ViewModels
{
    public class LinkedFilterSetViewModel : QuasaRiaViewModel, INameable
    {
        #region Instance Constructors

        /// <summary>
        /// Order matters here. LinkedFilterSet and the parent are assigned before
        /// InitialiseFilters, because it reads the set's LinkedFilters to seed each IsLinked and
        /// reads the parent's other sets to compute availability.
        /// </summary>
        public LinkedFilterSetViewModel(LinkedFilterSet linkedFilterSet, List<LinkableFilterViewModel> linkableFilterViewModels, LinkedFilterSetsViewModel parentLinkedFilterSetsViewModel)
        {
            LinkedFilterSet = (LinkedFilterSet)linkedFilterSet.Clone();
            ParentLinkedFilterSetsViewModel = parentLinkedFilterSetsViewModel;
            InitialiseFilters(linkableFilterViewModels);
            UpdateFilterNames();
        }

        /// <summary>
        /// For a new set, LinkedFilterSet keeps the empty instance from the property initialiser,
        /// so no filter starts linked. FilterNames stays null until the first add or remove,
        /// because UpdateFilterNames is not called here.
        /// </summary>
        public LinkedFilterSetViewModel(List<LinkableFilterViewModel> linkableFilterViewModels, LinkedFilterSetsViewModel parentLinkedFilterSetsViewModel)
        {
            ParentLinkedFilterSetsViewModel = parentLinkedFilterSetsViewModel;
            InitialiseFilters(linkableFilterViewModels);
        }

        #endregion

        #region Instance Properties

        public string Name
        {
            get => LinkedFilterSet.Name;
            set
            {
                if (LinkedFilterSet.Name != value)
                {
                    LinkedFilterSet.Name = value;
                    RaisePropertyChanged(() => Name);
                }
            }
        }

        /// <summary>
        /// Records the last name assigned automatically. UpdateLinkedFilterSetAutoName overwrites
        /// Name only while it still equals this value or is blank, so a name the user typed is
        /// kept.
        /// </summary>
        public string PreviousAutoName { get; set; }

        public string FilterNames { get; private set; }

        public LinkedFilterSetsViewModel ParentLinkedFilterSetsViewModel { get; set; }

        public bool ShowHiddenFilters
        {
            get => ParentLinkedFilterSetsViewModel.ShowHiddenFilters;
            set => ParentLinkedFilterSetsViewModel.ShowHiddenFilters = value;
        }

        /// <summary>
        /// Unlike ShowHiddenFilters, changing this option reruns the availability check, because
        /// the same-report rule depends on it.
        /// </summary>
        public bool MultipleFiltersPerReport
        {
            get => ParentLinkedFilterSetsViewModel.MultipleFiltersPerReport;
            set
            {
                if (ParentLinkedFilterSetsViewModel.MultipleFiltersPerReport != value)
                {
                    ParentLinkedFilterSetsViewModel.MultipleFiltersPerReport = value;
                    AbleLinkableFilterViewModels();
                    RaisePropertyChanged(() => MultipleFiltersPerReport);
                }
            }
        }

        public LinkedFilterSet LinkedFilterSet { get; set; } = new LinkedFilterSet();

        public ObservableCollection<LinkableFilterViewModel> Filters { get; private set; } = new ObservableCollection<LinkableFilterViewModel>();

        #endregion

        #region Instance Methods

        /// <summary>
        /// Names are refreshed only when the model's AddFilter returns true; RemoveFilter below
        /// follows the same pattern.
        /// </summary>
        public void AddFilter(LinkedFilterIdentifier linkedFilterIdentifier)
        {
            if (LinkedFilterSet.AddFilter(linkedFilterIdentifier))
            {
                UpdateFilterNames();
                UpdateLinkedFilterSetAutoName();
            }
        }

        public void RemoveFilter(LinkedFilterIdentifier linkedFilterIdentifier)
        {
            if (LinkedFilterSet.RemoveFilter(linkedFilterIdentifier))
            {
                UpdateFilterNames();
                UpdateLinkedFilterSetAutoName();
            }
        }

        /// <summary>
        /// The compatibility anchor is the dimension of the first entry in LinkedFilters, found
        /// among Filters by worksheet and dimension unique name; with nothing linked, every
        /// dimension passes. Each filter is first reset to linkable, and linked filters stay that
        /// way. An unlinked filter is checked against three rules in this order, and only the first
        /// failing reason is shown. For example, when the option is off and Product on a sheet is
        /// linked, another filter on that sheet gets the same-report reason even if another set
        /// also uses it.
        /// </summary>
        public void AbleLinkableFilterViewModels()
        {
            Core.Olap.Elements.Dimensions.Dimension firstDimension = null;
            var firstLinked = LinkedFilterSet.LinkedFilters.FirstOrDefault();
            if (firstLinked != null)
                firstDimension = Filters.FirstOrDefault(f => f.Worksheet == firstLinked.Worksheet &&
                                                             f.Dimension.UniqueName == firstLinked.DimensionUniqueName)
                    ?.Dimension;
            // Reference comparison excludes this set, so a filter linked here is not counted as
            // used elsewhere. Each other set is judged by the IsLinked flags on its own filter
            // clones.
            var otherLinkedSetsViewModels = ParentLinkedFilterSetsViewModel.LinkedFilterSetViewModels.Where(lfsvm => lfsvm != this).ToList();
            foreach (var linkableFilterViewModel in Filters)
            {
                linkableFilterViewModel.CanBeLinked = true;
                linkableFilterViewModel.CannotBeLinkedReason = null;
                if (!linkableFilterViewModel.IsLinked)
                {
                    bool sameReport = LinkedFilterSet.LinkedFilters.Any(lf => lf.Worksheet == linkableFilterViewModel.Worksheet);
                    bool isUsed = otherLinkedSetsViewModels.Any(lfsvm =>
                        lfsvm.Filters.Any(lfvm => lfvm.IsLinked && lfvm.Worksheet == linkableFilterViewModel.Worksheet &&
                                                  lfvm.Dimension.UniqueName == linkableFilterViewModel.Dimension.UniqueName));
                    var possibleFirstDimension = firstDimension == null || IsFilterDimensionLinkingCompatible(firstDimension, linkableFilterViewModel.Dimension);

                    if (!MultipleFiltersPerReport && sameReport)
                    {
                        linkableFilterViewModel.CanBeLinked = false;
                        linkableFilterViewModel.CannotBeLinkedReason = "Another filter in this report is linked and Multiple Filters per Report is turned off.";
                    }
                    else if (isUsed)
                    {
                        linkableFilterViewModel.CanBeLinked = false;
                        linkableFilterViewModel.CannotBeLinkedReason = "Filter is already included in another Linked Filter Set.";
                    }
                    else if (!possibleFirstDimension)
                    {
                        linkableFilterViewModel.CanBeLinked = false;
                        linkableFilterViewModel.CannotBeLinkedReason = "Filter is not compatible with the ones already included in this set.";
                    }
                }
            }
        }

        /// <summary>
        /// Two dimensions are compatible when they have the same VariantType and are both or
        /// neither ConnectionDimension, and both or neither MeasuresDimension. For example, a
        /// MeasuresDimension and an ordinary dimension with equal VariantType are not compatible.
        /// </summary>
        private bool IsFilterDimensionLinkingCompatible(Core.Olap.Elements.Dimensions.Dimension firstDimension, Core.Olap.Elements.Dimensions.Dimension secondDimension)
        {
            return firstDimension.VariantType == secondDimension.VariantType &&
                   (firstDimension is Core.Olap.Elements.Dimensions.Connections.ConnectionDimension) ==
                   (secondDimension is Core.Olap.Elements.Dimensions.Connections.ConnectionDimension) &&
                   (firstDimension is Core.Olap.Elements.Dimensions.MeasuresDimension) ==
                   (secondDimension is Core.Olap.Elements.Dimensions.MeasuresDimension);
        }

        /// <summary>
        /// Each input is cloned so this set has its own IsLinked flags. A clone with no parent yet,
        /// as with the fresh models LinkedFilterSetsViewModel creates, only stores the flag when
        /// IsLinked is set.
        /// </summary>
        private void InitialiseFilters(List<LinkableFilterViewModel> linkableFilterViewModels)
        {
            Filters.Clear();
            foreach (var linkableFilterViewModel in linkableFilterViewModels)
            {
                var linkableFilterViewModel2 = (LinkableFilterViewModel)linkableFilterViewModel.Clone();
                linkableFilterViewModel2.IsLinked = LinkedFilterSet.LinkedFilters.Any(lf => lf.Worksheet == linkableFilterViewModel.Worksheet && lf.DimensionUniqueName == linkableFilterViewModel.Dimension.UniqueName);
                linkableFilterViewModel2.ParentLinkedFilterSetViewModel = this;
                Filters.Add(linkableFilterViewModel2);
            }
            // While a set is being constructed it is not yet in the parent's collection, so only
            // sets that were added earlier count as other sets here.
            AbleLinkableFilterViewModels();
        }

        /// <summary>
        /// Collects the captions of the linked filters in LinkedFilters order and joins them with
        /// ", ". For example, linking Product and then Region gives "Product, Region". With nothing
        /// linked, the text is "(None selected)".
        /// </summary>
        private void UpdateFilterNames()
        {
            var filterNames = new UniqueList<string>();
            foreach (var linkedFilterIdentifier in LinkedFilterSet.LinkedFilters)
                filterNames.AddRange(Filters.Where(lfvm => lfvm.Worksheet == linkedFilterIdentifier.Worksheet && lfvm.Dimension.UniqueName == linkedFilterIdentifier.DimensionUniqueName).Select(lfvm => lfvm.Dimension.Caption));
            if (filterNames.Any())
                FilterNames = filterNames.JoinNonNullOrWhitespace(", ");
            else
                FilterNames = "(None selected)";
            RaisePropertyChanged(() => FilterNames);
        }

        /// <summary>
        /// A blank name produces one error and skips the count checks. Otherwise, zero or one
        /// linked filter each produce an error, and two or more pass. ValidatedObject is set to
        /// this set so ValidationSelection can select it.
        /// </summary>
        public IEnumerable<ValidationMessage> Validate()
        {
            var validationMessages = new List<ValidationMessage>();
            if (string.IsNullOrWhiteSpace(Name))
            {
                var validationMessage = ValidationMessage.Error("Linked Filter Set doesn't have a name.");
                validationMessage.ValidatedObject = this;
                validationMessages.Add(validationMessage);
            }
            else
            {
                if (LinkedFilterSet.LinkedFilters.Count() == 1)
                {
                    var validationMessage = ValidationMessage.Error($"Linked Filter Set '{Name}' has only one filter selected but its purpose is to link at least two filters.");
                    validationMessage.ValidatedObject = this;
                    validationMessages.Add(validationMessage);
                }

                if (LinkedFilterSet.LinkedFilters.Count() == 0)
                {
                    var validationMessage = ValidationMessage.Error($"Linked Filter Set '{Name}' has no filters selected but its purpose is to link at least two filters.");
                    validationMessage.ValidatedObject = this;
                    validationMessages.Add(validationMessage);
                }
            }
            return validationMessages;
        }

        /// <summary>
        /// Runs only when exactly one filter is linked and the name is blank or still automatic.
        /// For example, a new set named "Unnamed", with PreviousAutoName also "Unnamed", that links
        /// Product becomes "Product". Linking a second filter keeps that name. Unlinking back to
        /// one filter renames the set to the remaining caption if the name was never edited.
        /// </summary>
        private void UpdateLinkedFilterSetAutoName()
        {
            if (LinkedFilterSet.LinkedFilters.Count() == 1)
                if (Name == PreviousAutoName || (string.IsNullOrWhiteSpace(Name)))
                {
                    var firstLinked = LinkedFilterSet.LinkedFilters.First();
                    var linkableFilterViewModel = Filters.FirstOrDefault(f => f.Worksheet == firstLinked.Worksheet &&
                                                                              f.Dimension.UniqueName == firstLinked.DimensionUniqueName);
                    Name = linkableFilterViewModel.Dimension.Caption;
                    PreviousAutoName = Name;
                }
        }

        #endregion
    }
}
