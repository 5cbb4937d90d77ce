/*
 * Manages a two-list picker for calculated members. Initialise splits the given members into an
 * available list and a chosen list. The select and unselect commands then move the user's current
 * selection from one list to the other. The selection properties are set from outside. Their
 * setters also raise change notifications for the Has... flags, which the commands use as their
 * can-execute checks.
 */
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.UI.WPF.Helpers.Commands;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace QuasaRia.UI.WPF.ViewModels.Calculations
{
    public class CalculationSelectionViewModel : QuasaRiaViewModel
    {
        public bool HasSelectedAvailableCalculation => SelectedAvailable.Any();
        public bool HasSelectedChosenCalculation => SelectedChosen.Any();
        public IEnumerable<CalculatedMember> SelectedAvailable
        {
            get => selectedAvailable;
            // Raising HasSelectedAvailableCalculation as well keeps that derived flag, and so
            // SelectCalculationCommand's check, in step with the new selection.
            set
            {
                selectedAvailable = value;
                RaisePropertyChanged(() => SelectedAvailable);
                RaisePropertyChanged(() => HasSelectedAvailableCalculation);
            }
        }
        public IEnumerable<CalculatedMember> SelectedChosen
        {
            get => selectedChosen;
            set
            {
                selectedChosen = value;
                RaisePropertyChanged(() => SelectedChosen);
                RaisePropertyChanged(() => HasSelectedChosenCalculation);
            }
        }

        public ObservableCollection<CalculatedMember> AvailableCalculations { get; } = new ObservableCollection<CalculatedMember>();
        public ObservableCollection<CalculatedMember> ChosenCalculations { get; } = new ObservableCollection<CalculatedMember>();

        public RelayCommand UnselectCalculationCommand { get; private set; }
        public RelayCommand SelectCalculationCommand { get; private set; }

        /// <summary>
        /// Both start empty rather than null, so the Has... flags and the move loops work before
        /// any selection is set.
        /// </summary>
        private IEnumerable<CalculatedMember> selectedAvailable = Enumerable.Empty<CalculatedMember>();
        private IEnumerable<CalculatedMember> selectedChosen = Enumerable.Empty<CalculatedMember>();

        public CalculationSelectionViewModel()
        {
            var cts = new ClaimTypes();
            UnselectCalculationCommand = new RelayCommand("Unselect Calculation",
                                                          cts.Unsecured,
                                                          (p) => UnselectCalculations(),
                                                          (p) => HasSelectedChosenCalculation);

            SelectCalculationCommand = new RelayCommand("Select Calculation",
                                                        cts.Unsecured,
                                                        (p) => SelectCalculations(),
                                                        (p) => HasSelectedAvailableCalculation);
        }

        /// <summary>
        /// Available gets availableCalcMems minus currentSelectedMems through Except, which also
        /// drops duplicates: for example, available {A, B, C} and current {B} give Available {A, C}
        /// and Chosen {B}. Chosen takes currentSelectedMems as it is, including members that are
        /// not in the available list.
        /// </summary>
        public void Initialise(IEnumerable<CalculatedMember> availableCalcMems, IEnumerable<CalculatedMember> currentSelectedMems)
        {
            AvailableCalculations.Clear();
            foreach (var item in availableCalcMems.Except(currentSelectedMems))
            {
                AvailableCalculations.Add(item);
            }

            ChosenCalculations.Clear();
            foreach (var item in currentSelectedMems)
            {
                ChosenCalculations.Add(item);
            }
        }

        public void UnselectCalculations()
        {
            // The selection is copied first because the loop changes the lists it may be drawn
            // from; each item is added to the other list before it is removed from this one.
            foreach (var item in SelectedChosen.ToList())
            {
                AvailableCalculations.Add(item);
                ChosenCalculations.Remove(item);
            }
        }
        public void SelectCalculations()
        {
            // Mirrors UnselectCalculations in the other direction, working from a copy of the
            // selection for the same reason.
            foreach (var item in SelectedAvailable.ToList())
            {
                ChosenCalculations.Add(item);
                AvailableCalculations.Remove(item);
            }
        }
    }
}
