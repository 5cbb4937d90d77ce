/*
 * Edits the subtotal levels and the grand total of one report axis. The constructor builds one
 * SubtotalDefinitionModel for each axis dimension that already has a saved level. For the down
 * axis only, it also builds a depth-0 level that holds the grand total's per-measure aggregations.
 * Commands add, remove, reformat and re-aggregate definitions, and the dialogs come from the IoC
 * container. Changes to the collection, or to the definitions built in the constructor, are raised
 * again as a SubtotalDefinitions change. Validate reports duplicate dimensions and blank captions,
 * and AssembleHierarchy turns the definitions back into Level objects and writes the grand-total
 * settings into the all member it is given.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Linq.Expressions;

using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Members.Hierarchies;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.Columns;
using QuasaRia.Core.Olap.Reports.Formatting.Fonts;
using QuasaRia.Core.Olap.Reports.Formatting.Rows.Subtotals;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Models;
using QuasaRia.UI.WPF.ViewModels.Formatting;
using QuasaRia.UI.WPF.Views.Formatting;
using QuasaRia.UI.WPF.Views.Hierarchies;

namespace QuasaRia.UI.WPF.ViewModels.Hierarchies.Totals
{
    public class AxisSubtotalsViewModel : QuasaRiaViewModel
    {
        /// <summary>
        /// The definitions in display order; AssembleHierarchy emits its levels in this same order.
        /// </summary>
        [TrackChangeProperty]
        public ObservableCollection<SubtotalDefinitionModel> SubtotalDefinitions { get; } = new ObservableCollection<SubtotalDefinitionModel>();

        /// <summary>
        /// Carries the grand total's measure aggregations for the down axis; it stays null on the
        /// across axis, so every reader here checks the axis or null first.
        /// </summary>
        [TrackChangeProperty]
        public SubtotalDefinitionModel GrandTotalDefinition { get; }
        
        /// <summary>
        /// Copied from the constructor argument; whether it is empty decides the can-execute of
        /// three commands and whether the grand total is shown.
        /// </summary>
        [TrackChangeProperty]
        public ObservableCollection<Dimension> DimensionsInAxis { get; private set; }

        private SubtotalDefinitionModel selectedSubtotal;

        public SubtotalDefinitionModel SelectedSubtotal
        {
            get { return selectedSubtotal; }
            set
            {
                if (selectedSubtotal != value)
                {
                    selectedSubtotal = value;
                    RaisePropertyChanged(() => SelectedSubtotal);
                }
            }
        }

        /// <summary>
        /// Backing field for GrandTotalCaption; grandTotalEnabled, declared at the end of the
        /// class, backs GrandTotalEnabled.
        /// </summary>
        private string grandTotalCaption;
        [TrackChangeProperty]
        public bool GrandTotalEnabled
        {
            get { return grandTotalEnabled; }
            set
            {
                grandTotalEnabled = value; 
                RaisePropertyChanged(()=>GrandTotalEnabled);
            }
        }
        [TrackChangeProperty]
        public string GrandTotalCaption
        {
            get { return grandTotalCaption; }
            set
            {
                grandTotalCaption = value; 
                RaisePropertyChanged(() => GrandTotalCaption);
            }
        }
        [TrackChangeProperty]
        public FormatViewModel GrandTotalFormat { get; set; }


        /// <summary>
        /// Only the three dialog handlers set this, and only to true; the setter raises a
        /// notification only when the value actually changes.
        /// </summary>
        private bool hasChanges;
        [TrackChangeProperty]
        public bool HasChanges
        {
            get { return hasChanges; }
            private set
            {
                if (hasChanges != value)
                {
                    hasChanges = value;

                    RaisePropertyChanged(() => HasChanges);
                }
            }
        }


        /// <summary>
        /// Computed once in the constructor from the axis dimensions and not updated afterwards.
        /// </summary>
        public bool HasDimensionsOnAxis { get; private set; }

        public RelayCommand AddNewSubtotalCommand { get; private set; }
        public RelayCommand RemoveSubtotalCommand { get; private set; }

        public RelayCommand EditSubtotalFormattingCommand { get; private set; }

        public RelayCommand EditGrandTotalFormattingCommand { get; private set; }
        public RelayCommand AggregationByMeasureSubtotalCommand { get; private set; }

        /// <summary>
        /// Shared with the other axis's view model; here it only generates unique names for
        /// subtotal levels.
        /// </summary>
        private readonly SubtotalHierarchy hierarchy;

        private readonly bool isAcrossAxis;

        private readonly OlapReport report;
        public AxisSubtotalsViewModel(OlapReport report, SubtotalHierarchy hierarchy, IEnumerable<Level> levelsInAxis, AllMember axisAllMember, IEnumerable<Dimension> dimensionsInAxis, string defaultAllMemberCaption, bool isAcrossAxis)
        {
            Contract.RequiresNotNull(report, "report");
            Contract.RequiresNotNull(hierarchy, "hierarchy");
            Contract.RequiresNotNull(levelsInAxis, "levelsInAxis");
            Contract.RequiresNotNull(axisAllMember, "axisAllMember");
            Contract.RequiresNotNull(dimensionsInAxis, "dimensionsInAxis");

            Contract.RequiresNotNullOrEmpty(defaultAllMemberCaption, "defaultAllMemberCaption");
           
            this.report = report;
            this.hierarchy = hierarchy;
            this.isAcrossAxis = isAcrossAxis;

            // Keys the saved levels by dimension so the loop can find the level for each axis
            // dimension; a dimension with no saved level gets no definition.
            var dimLevels = levelsInAxis.ToUniqueDictionary(l => l.Dimension);

            foreach (var dimension in dimensionsInAxis)
            {
                Level level;
                if (dimLevels.TryGetValue(dimension, out level))
                {
                    // Definitions are created in dimensionsInAxis order, not in the order of the
                    // saved levels.
                    var subtotalViewModel = new SubtotalDefinitionModel(report, level, isAcrossAxis);
                    
                    SubtotalDefinitions.Add(subtotalViewModel);

                    subtotalViewModel.PropertyChanged += OnPropertyChanged;
                }
            }

            if (!isAcrossAxis)
            {
                // If the axis has no dimensions, FirstOrDefault leaves this level's dimension
                // null.
                var grandTotalLevel = new Level
                {
                    Dimension = dimensionsInAxis.FirstOrDefault(), //use the first dimension as a sacrificial dimension
                    Depth = 0,
                    Caption = "Sacrificial"
                };

                //we must set the aggregations of the sacrificial level to match
                //that of the axis all member
                axisAllMember.AllMeasureAggregations.ForEach(a => grandTotalLevel.SetAggregationForMeasureMember(a.Key, a.Value));

                GrandTotalDefinition = new SubtotalDefinitionModel(report, grandTotalLevel, isAcrossAxis);
                GrandTotalDefinition.PropertyChanged += OnPropertyChanged;
            }

            GrandTotalEnabled = axisAllMember.Visible;
            // Only a null caption falls back to the default; an empty caption is kept as it is.
            GrandTotalCaption = axisAllMember.Caption ?? defaultAllMemberCaption;
            GrandTotalFormat = FormatViewModel.Create(axisAllMember.Format, report);
            DimensionsInAxis = new ObservableCollection<Dimension>(dimensionsInAxis);
            HasDimensionsOnAxis = dimensionsInAxis.Any();
            SubtotalDefinitions.CollectionChanged += OnCollectionChanged;
          
            var claimTypes = new ClaimTypes().Unsecured;

            // AddNewSubtotal calls First on DimensionsInAxis, so its can-execute requires the axis
            // to have at least one dimension.
            AddNewSubtotalCommand = new RelayCommand("Add New Subtotal",claimTypes,p => AddNewSubtotal(), p => DimensionsInAxis.Any());
            RemoveSubtotalCommand = new RelayCommand("Remove Subtotal", claimTypes, p => RemoveSubtotal(p));
            EditSubtotalFormattingCommand = new RelayCommand("Edit Subtotal Formatting", claimTypes, p => EditSubtotalFormatting(p), p => DimensionsInAxis.Any());
            EditGrandTotalFormattingCommand = new RelayCommand("Edit Grand Total Formatting", claimTypes, p => EditGrandTotalFormatting(), p => DimensionsInAxis.Any());
            // This can-execute reads GrandTotalDefinition, which is null on the across axis, so it is false there.
            AggregationByMeasureSubtotalCommand = new RelayCommand("Edit Measure Aggregations", claimTypes, p => AggregationByMeasure(p), p => GrandTotalDefinition != null && GrandTotalDefinition.HasMeasureAggregations);
        }

        /// <summary>
        /// Hooked only to the definitions built in the constructor and to the grand-total
        /// definition. Any property change on them is raised again as a SubtotalDefinitions change
        /// for listeners of this view model.
        /// </summary>
        void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(() => SubtotalDefinitions);
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(() => SubtotalDefinitions);
        }

        /// <summary>
        /// Collects every error instead of stopping at the first one; the result is empty when all
        /// definitions are valid.
        /// </summary>
        public IEnumerable<ValidationMessage> Validate()
        {
            var results = new List<ValidationMessage>();

            // Produces one error per repeated dimension, whatever its count: three definitions on
            // the same dimension form one group of 3 and give one message.
            foreach (var g in (from s in SubtotalDefinitions
                               group s by s.Dimension))
            {
                if (g.Count() > 1)
                {
                    results.Add(new ValidationMessage
                    {
                        Level = ValidationLevel.Error,
                        Message = g.Key.Caption + " is used in more than one subtotal level."
                    });
                }
            }

            foreach (var level in SubtotalDefinitions)
            {
                // A caption made only of whitespace counts as empty.
                if (string.IsNullOrWhiteSpace(level.Caption))
                {
                    results.Add(new ValidationMessage
                    {
                        Level = ValidationLevel.Error,
                        Message = $"Subtotal Caption for Dimension {level.Dimension} cannot be empty."
                    });
                }
            }

            return results.AsEnumerable();
        }


        /// <summary>
        /// Builds fresh Level objects from the definitions and updates allMember in place; storing
        /// the returned levels in the hierarchy is left to the caller.
        /// </summary>
        public IEnumerable<Level> AssembleHierarchy(AllMember allMember)
        {
            // This default is used when there are no definitions.
            Dimension lastDimension = DimensionsInAxis.FirstOrDefault();
           
            var subtotalLevels = new List<Level>();
           
            if (SubtotalDefinitions.Any())
            {
                // When definitions exist, the all member takes the first definition's dimension
                // instead. For example, axis [Region, Product] with definitions [Product, Region]
                // gives Product.
                lastDimension = SubtotalDefinitions.First().Dimension;

                foreach (var s in SubtotalDefinitions)
                {
                    var subtotalLevel = new Level
                    {
                        Caption = s.Caption,
                        Dimension = s.Dimension,
                        UniqueName = hierarchy.CreateChildUniqueName(s.Dimension.Name + "Subtotal"),
                        Format = s.Format.Format,
                        Visible = s.Visible
                    };

                    s.AllMeasureAggregations.ForEach(a => subtotalLevel.SetAggregationForMeasureMember(a.Key, a.Value));

                    subtotalLevels.Add(subtotalLevel);
                }
            }

            // With no axis dimensions and no definitions, the all member keeps its current
            // dimension.
            if (lastDimension != null)
            {
                allMember.Dimension = lastDimension;
            }

            // GrandTotalDefinition is null on the across axis, so its aggregations are copied only
            // for the down axis.
            if (!isAcrossAxis)
            {
                GrandTotalDefinition.AllMeasureAggregations.ForEach(a => allMember.SetAggregationForMeasureMember(a.Key, a.Value));
            }
            allMember.Caption = GrandTotalCaption;
            // An axis with no dimensions hides the grand total, even when GrandTotalEnabled is
            // true.
            allMember.Visible = GrandTotalEnabled && DimensionsInAxis.Any();
            allMember.Format = GrandTotalFormat.Format;
            return subtotalLevels;
        }

        /// <summary>
        /// If the removed definition was selected, the selection moves to a remaining one, or to
        /// null if none remain.
        /// </summary>
        private void RemoveSubtotal(object subtotal)
        {
            var currVm = (SubtotalDefinitionModel)subtotal;

            // The index is taken before removal so the code can tell whether the removed item was
            // the last one.
            int index = SubtotalDefinitions.IndexOf(currVm);

            SubtotalDefinitions.Remove(currVm);

            if (SelectedSubtotal == currVm)
            {
                if (SubtotalDefinitions.Any())
                {
                    // Example: with 3 items, removing index 2 leaves Count 2; since 2 >= 2, the
                    // new last item is selected. Removing index 0 or 1 selects the first item.
                    if (index >= SubtotalDefinitions.Count)
                    {
                        SelectedSubtotal = SubtotalDefinitions.ElementAt(SubtotalDefinitions.Count - 1);
                    }
                    else
                    {
                        SelectedSubtotal = SubtotalDefinitions.First();
                    }
                }
                else
                {
                    SelectedSubtotal = null;
                }
            }
        }

        /// <summary>
        /// Always adds a definition on the first axis dimension and selects it; the user changes
        /// the dimension later on the model.
        /// </summary>
        private void AddNewSubtotal()
        {
            var dimension = DimensionsInAxis.First();

            var subtotalLevel = new Level
            {
                Caption = "Total {0}",
                Depth = 1,
                Dimension = dimension,
                UniqueName = hierarchy.CreateChildUniqueName(dimension.Name + "Subtotal")
            };

            // The across axis needs a ColumnFormat placed by a tuple holding the dimension's
            // NullMember, and the down axis needs a SubtotalRowFormat; in both cases the font is
            // italic.
            if (isAcrossAxis)
            {
                var columnFormat = new ColumnFormat
                                   {
                                       PlacementTuple = new OlapTuple { NullMember.Get(dimension) }
                                   };
                columnFormat.DefaultFormat.FormatStyle.Font.FontStyle = FontStyle.Italic;

                subtotalLevel.Format = columnFormat;
            }
            else
            {
                var rowFormat = new SubtotalRowFormat();
                rowFormat.FormatStyle.Font.FontStyle = FontStyle.Italic;

                subtotalLevel.Format = rowFormat;
            }

            // This new definition is not hooked to OnPropertyChanged, unlike those built in the
            // constructor; only the collection's change event reports it.
            var sdef = new SubtotalDefinitionModel(report, subtotalLevel, isAcrossAxis);
            SubtotalDefinitions.Add(sdef);

            SelectedSubtotal = sdef;
        }

        /// <summary>
        /// The dialog edits a clone of the definition's format, so the definition keeps its old
        /// format unless the dialog returns true.
        /// </summary>
        private void EditSubtotalFormatting(object parameter)
        {
            var subtotalViewModel = (SubtotalDefinitionModel)parameter;
            var formatView = IocContainer.Instance.Get<FormatView>();
            formatView.Format = FormatViewModel.Create((Format)subtotalViewModel.Format.Format.Clone(), report);

            bool result = IocContainer.Instance.Get<UIFactory>()
                                              .ShowModalView(formatView, "Edit Subtotal Formatting", 900, 600);

            if (result)
            {
                // Save runs on the edited copy before that copy replaces the definition's format.
                formatView.Format.Save();
                subtotalViewModel.Format = formatView.Format;
                HasChanges = true;
            }
        }

        /// <summary>
        /// Works the same way as EditSubtotalFormatting, but on the grand total's format.
        /// </summary>
        private void EditGrandTotalFormatting()
        {
            var formatView = IocContainer.Instance.Get<FormatView>();
            formatView.Format = FormatViewModel.Create((Format)GrandTotalFormat.Format.Clone(), report);

            bool result = IocContainer.Instance.Get<UIFactory>()
                                              .ShowModalView(formatView, "Edit Grand Total Formatting", 900, 600);

            if (result)
            {
                formatView.Format.Save();
                GrandTotalFormat = formatView.Format;
                HasChanges = true;
            }
        }

        /// <summary>
        /// Fills the dialog with the definition's current aggregations; if the dialog returns true,
        /// each aggregation in it is written back to that definition.
        /// </summary>
        private void AggregationByMeasure(object parameter)
        {
            var subtotalViewModel = (SubtotalDefinitionModel)parameter;

            var view = IocContainer.Instance.Get<AggregationByMeasureView>();

            var aggs = subtotalViewModel.AllMeasureAggregations;
            view.ViewModel.SetReport(report, aggs);

            bool result = IocContainer.Instance.Get<UIFactory>()
                                              .ShowModalView(view, "Edit Measure Totalling", 500, 300);
            if (result)
            {
                view.ViewModel.Aggregations.ForEach(a => subtotalViewModel.SetAggregationForMember(a.Measure, a.Aggregation));
                
                HasChanges = true;
            }
        }

        

        private bool grandTotalEnabled;
    }
}
