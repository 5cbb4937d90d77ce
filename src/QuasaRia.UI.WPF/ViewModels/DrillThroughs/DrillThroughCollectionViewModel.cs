/*
 * Edits the list of drill throughs for one OLAP report. SetReport must run first: it stores the
 * report, collects the dimensions on its down and across axes and selections, sorted by caption,
 * and loads any existing drill throughs from the report's DrillThroughPlugin under a cancellable
 * progress dialog. Every drill through view model receives that same sorted dimension sequence.
 * The add, remove and move commands all act on DrillThroughs and SelectedDrillThrough. Validate
 * gathers messages from each item, and Save replaces the plugin's contents with each item's
 * SelectedDrillThrough in list order.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Reports.DrillThroughs;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Models.Progress;
using QuasaRia.UI.WPF.Views.Progress;
using QuasaRia.Core.Validation;
using QuasaRia.Core.Olap.Reports.DrillThroughs.Urls;

#endregion

namespace QuasaRia.UI.WPF.ViewModels.DrillThroughs
{
    /// <summary>
    /// A view model for editing a collection of drill throughs.
    /// </summary>
    public class DrillThroughCollectionViewModel : QuasaRiaViewModel
    {
        #region Fields

        /// <summary>
        /// Set by SetReport; Save and both add commands use it, so they depend on SetReport having
        /// run.
        /// </summary>
        private OlapReport report;
        /// <summary>
        /// A deferred OrderBy over the collected dimensions, so it is sorted again each time it is
        /// enumerated.
        /// </summary>
        private IEnumerable<Dimension> sourceReportDimensionsInOrder;
        private DrillThroughViewModel selectedDrillThrough;

        #endregion

        #region Observable Properties

        /// <summary>
        /// Gets or sets a value indicating the currently selected drill through.
        /// </summary>
        public DrillThroughViewModel SelectedDrillThrough
        {
            get
            {
                return selectedDrillThrough;
            }

            set
            {
                // HasSelectedDrillThrough is derived from this value, so both notifications are
                // raised together.
                if (selectedDrillThrough != value)
                {
                    selectedDrillThrough = value;
                    RaisePropertyChanged(() => SelectedDrillThrough);
                    RaisePropertyChanged(() => HasSelectedDrillThrough);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether a drill through is currently selected.
        /// </summary>
        public bool HasSelectedDrillThrough
        {
            get { return SelectedDrillThrough != null; }
        }

        #endregion

        #region Read-Only Properties

        /// <summary>
        /// Gets an observable collection of drill throughs.
        /// </summary>
        public ObservableCollection<DrillThroughViewModel> DrillThroughs { get; } = new ObservableCollection<DrillThroughViewModel>();

        #endregion

        #region Commands

        /// <summary>
        /// Gets a command that adds a drill through to a report.
        /// </summary>
        public RelayCommand AddDrillThroughToReportCommand { get; private set; }

        /// <summary>
        /// Gets a command that adds a drill through to a URL.
        /// </summary>
        public RelayCommand AddDrillThroughToUrlCommand { get; private set; }

        /// <summary>
        /// Gets a command that removes a drill through.
        /// </summary>
        public RelayCommand RemoveDrillThroughCommand { get; private set; }

        /// <summary>
        /// Gets a command that moves a a drill through up the collection.
        /// </summary>
        public RelayCommand MoveDrillThroughUpCommand { get; private set; }

        /// <summary>
        /// Gets a command that moves a a drill through down the collection.
        /// </summary>
        public RelayCommand MoveDrillThroughDownCommand { get; private set; }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="DrillThroughCollectionViewModel" /> class.
        /// </summary>
        public DrillThroughCollectionViewModel()
        {
            // Every command uses the Unsecured claim type.
            var unsecured = new Core.Security.ClaimTypes.ClaimTypes().Unsecured;

            AddDrillThroughToReportCommand = new RelayCommand(
                "Add Drill Through to Report",
                unsecured,
                p => AddDrillThroughToReport());

            AddDrillThroughToUrlCommand = new RelayCommand(
                "Add Drill Through to URL",
                unsecured,
                p => AddDrillThroughToUrl());

            // This command takes the item to remove as its parameter rather than using the current
            // selection.
            RemoveDrillThroughCommand = new RelayCommand(
                "Remove Drill Through",
                unsecured,
                RemoveDrillThrough);

            MoveDrillThroughUpCommand = new RelayCommand(
                "Move Drill Through Up",
                unsecured,
                p => MoveDrillThroughUp(),
                p => CanMoveDrillThroughUp());

            MoveDrillThroughDownCommand = new RelayCommand(
                "Move Drill Through Down",
                unsecured,
                p => MoveDrillThroughDown(),
                p => CanMoveDrillThroughDown());
        }

        public bool SetReport(OlapReport report)
        {
            Contract.RequiresNotNull(report, "report");
            this.report = report;
            // Cleared so that calling SetReport again does not append to a previous report's
            // items.
            DrillThroughs.Clear();
            // Dimensions are gathered in axis order (down, across, then selections) into a
            // UniqueList before sorting by caption.
            var hasReportDimensions = new UniqueList<Dimension>();
            hasReportDimensions.AddRange(report.DownAxis.Dimensions);
            hasReportDimensions.AddRange(report.AcrossAxis.Dimensions);
            hasReportDimensions.AddRange(SelectionDimensions(report));
            sourceReportDimensionsInOrder = hasReportDimensions.OrderBy(d => d.Caption);
            var continueWithOperation = true;
            // With no drill through plugin, nothing is loaded and the method returns true.
            if (report.PluginManager.Exists<DrillThroughPlugin>())
            {
                var drillThrusRead = new List<DrillThroughViewModel>();
                var drillThroughPlugin = report.PluginManager.Get<DrillThroughPlugin>();
                var progressDialog = new ProgressDialog(null, new ProgressSettingsModel { ShowCancelButton = true, ShowProgressBarIndeterminate = false });
                // The loader fills a local list; its items are copied into DrillThroughs only
                // after DoWork returns.
                var result = progressDialog.DoWork(() => LoadDrillThroughsAsync(report, drillThrusRead, drillThroughPlugin, progressDialog));
                if (result.Error != null)
                {
                    // A load error is rethrown, leaving DrillThroughs empty.
                    throw result.Error;
                }

                // Cancelling makes SetReport return false, but whatever was read before that point
                // is still added below.
                continueWithOperation = !result.Cancelled;
                drillThrusRead.ForEach(dt => DrillThroughs.Add(dt));
            }

            // Selects the first item, or null when there are none.
            SelectedDrillThrough = DrillThroughs.FirstOrDefault();
            
            return continueWithOperation;
        }

        /// <summary>
        /// Returns messages from every drill through in list order; an empty result means nothing
        /// reported a problem.
        /// </summary>
        public IEnumerable<ValidationMessage> Validate()
        {
            var messages = new List<ValidationMessage>();
            foreach (var drillThrough in DrillThroughs)
            {
                messages.AddRange(drillThrough.Validate());
            }

            return messages;
        }

        /// <summary>
        /// Clears the plugin and then sets it, so the saved order is the current DrillThroughs
        /// order set by the move commands.
        /// </summary>
        public void Save()
        {
            var drillThroughPlugin = report.PluginManager.Get<DrillThroughPlugin>();
            drillThroughPlugin.Clear();
            drillThroughPlugin.Set(DrillThroughs.Select(d => d.SelectedDrillThrough));
        }

        private void LoadDrillThroughsAsync(OlapReport report, List<DrillThroughViewModel> drillThrusRead, DrillThroughPlugin drillThroughPlugin, ProgressDialog progressDialog)
        {
            progressDialog.DisplayProgressPercentage(0, "Loading Drill Throughs ...");
            var drillThroughCollection = drillThroughPlugin.DrillThroughCollection;
            var i = 1;
            // With zero drill throughs the loop body never runs, so 100 / total is never evaluated
            // with a zero divisor.
            var total = drillThroughCollection.Count();
            foreach (var drillThrough in drillThroughCollection)
            {
                // Integer division: with 3 items the step is 100 / 3 = 33, giving 0, 33 and 66;
                // with more than 100 items the step is 0, so every item shows 0 until the final
                // 100.
                var percentageComplete = (100 / total) * (i - 1);
                progressDialog.DisplayProgressPercentage(percentageComplete, $"Loading Drill Through {i}: {drillThrough.Name}...");
                DrillThroughViewModel drillThroughViewModel;
                // The concrete drill through type chooses the view model; any other type throws
                // and ends the load.
                if (drillThrough is DrillThroughToReport drillThroughToReport)
                {
                    drillThroughViewModel = new DrillThroughToReportViewModel(report, drillThroughToReport, sourceReportDimensionsInOrder);
                }
                else if (drillThrough is DrillThroughToUrl drillThroughToUrl)
                {
                    drillThroughViewModel = new DrillThroughToUrlViewModel(report, drillThroughToUrl, sourceReportDimensionsInOrder);
                }
                else
                {
                    throw new ArgumentOutOfRangeException($"Drill through '{drillThrough.Name}' in report '{report.Name}' is of unrecognised type '{drillThrough.GetType().FullName}'.");
                }

                drillThrusRead.Add(drillThroughViewModel);
                ++i;
            }

            progressDialog.DisplayProgressPercentage(100, "Load Complete");
            // Pauses so the completed state stays on screen for half a second before the dialog
            // closes.
            System.Threading.Thread.Sleep(500);
        }

        private IEnumerable<Dimension> SelectionDimensions(OlapReport report)
        {
            var selectedDimensions = new UniqueList<Dimension>();
            // Selection dimensions are appended in the order the report's selections are held.
            var orderedSelections = report.Selections.SelectionsInOrder();
            foreach (var selection in orderedSelections)
            {
                selectedDimensions.AddRange(selection.Dimensions);
            }

            return selectedDimensions.AsEnumerable();
        }

        /// <summary>
        /// Creates an empty report drill through, appends it at the end and selects it.
        /// </summary>
        private void AddDrillThroughToReport()
        {
            var drillThroughToReport = new DrillThroughToReport();
            var drillThroughToReportViewModel = new DrillThroughToReportViewModel(report, drillThroughToReport, sourceReportDimensionsInOrder);
            DrillThroughs.Add(drillThroughToReportViewModel);
            SelectedDrillThrough = drillThroughToReportViewModel;
        }

        /// <summary>
        /// Same as adding a report drill through, but for a URL target.
        /// </summary>
        private void AddDrillThroughToUrl()
        {
            var drillThroughToUrl = new DrillThroughToUrl();
            var drillThroughViewModel = new DrillThroughToUrlViewModel(report, drillThroughToUrl, sourceReportDimensionsInOrder);
            DrillThroughs.Add(drillThroughViewModel);
            SelectedDrillThrough = drillThroughViewModel;
        }

        private void RemoveDrillThrough(object parameter)
        {
            // The index is taken before removal so the selection can stay in place: removing index
            // 1 of 3 selects the item that moves into index 1, and removing index 2 of 3 selects
            // Math.Min(2, 1) = 1.
            var target = (DrillThroughViewModel)parameter;
            var index = DrillThroughs.IndexOf(target);
            DrillThroughs.Remove(target);
            if (DrillThroughs.Any())
            {
                var newIndex = Math.Min(index, DrillThroughs.Count - 1);
                SelectedDrillThrough = DrillThroughs.ElementAt(newIndex);
            }
            else
            {
                SelectedDrillThrough = null;
            }
        }

        /// <summary>
        /// The current selection is wrapped in a one-item array for the collection's move helpers.
        /// </summary>
        private bool CanMoveDrillThroughDown()
        {
            return DrillThroughs.CanMoveDown(new[] { SelectedDrillThrough });
        }

        private void MoveDrillThroughDown()
        {
            DrillThroughs.MoveDown(new[] { SelectedDrillThrough });
        }

        private void MoveDrillThroughUp()
        {
            DrillThroughs.MoveUp(new[] { SelectedDrillThrough });
        }

        private bool CanMoveDrillThroughUp()
        {
            return DrillThroughs.CanMoveUp(new[] { SelectedDrillThrough });
        }

    }
}
