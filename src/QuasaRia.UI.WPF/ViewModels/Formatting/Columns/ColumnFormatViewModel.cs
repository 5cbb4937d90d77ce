/*
 * Wraps one ColumnFormat so the WPF formatting UI can edit it. The constructor treats the column
 * as a value column when its placement tuple holds no Dimension. From that it derives the data
 * type name, the value selection types and the selection modes, and builds the DefaultFormat
 * editor from them. Width edits go straight into the model's ColumnWidth. The Auto/FixedWidth
 * choice is kept locally until Save hands it to DefaultColumnFormatViewModel.SaveColumnWidth, so
 * Save must be called for the default style and the width choice to reach the model.
 * ViewConditionalOverrides opens a modal editor for the column's conditional formats and saves it
 * only when the dialog is confirmed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Olap.Reports.Formatting.Conditionals;
using QuasaRia.UI.WPF.ViewModels.Formatting.ConditionalFormatting;
using QuasaRia.UI.WPF.ViewModels.Formatting.Defaults;
using QuasaRia.UI.WPF.ViewModels.Columns;
using QuasaRia.UI.WPF.ViewModels.Selections.ValueSelections;
using QuasaRia.Core.Reports.Olap.Columns;
using QuasaRia.Core.Olap.Reports.Formatting.Columns;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Olap.Reports;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Reports.Olap.Plugins;
using Dimension = QuasaRia.Core.Olap.Elements.Dimensions.Dimension;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Views.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats;
using DataFormat = QuasaRia.Core.Olap.Reports.Formatting.DataFormats.DataFormat;
using QuasaRia.UI.WPF.ViewModels.Formatting.Defaults;
using System.Windows;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.Columns
{
	[System.Diagnostics.DebuggerDisplay("{PlacementTuple.ElementUniqueNames}")]
	public class ColumnFormatViewModel : FormatViewModel
    {
        #region Properties

        #region Override Properties

        /// <summary>
        /// The model being edited; it is the same object passed to the base constructor as the
        /// format.
        /// </summary>
        protected ColumnFormat columnFormat;
        /// <summary>
        /// Local Auto/FixedWidth choice, started from whether the model already has a width; it is
        /// only handed to the model side at Save.
        /// </summary>
        protected ColumnWidthSetting columnWidthSetting;

        #endregion

        #region View Model Properties

        private IEnumerable<AvailableValueSelectionTypeViewModel> availableValueSelectionTypes;

        #endregion

        #region Model Properties

        public ConditionalFormatViewModel DefaultFormat { get; private set; }

        /// <summary>
        /// Reads the model width, or the shared default when the model has none. The setter
        /// compares against that effective value. With no stored width, assigning the default width
        /// changes nothing and the setting stays Auto. Any other value is stored and forces
        /// FixedWidth, which also raises IsColumnWidthSpecified.
        /// </summary>
        public int ColumnWidth
        {
            get => columnFormat.ColumnWidth ?? DefaultColumnFormatViewModel.DefaultColumnWidth;
            set
            {
                if (ColumnWidth != value)
                {
                    columnFormat.ColumnWidth = value;
                    ColumnWidthSettingValue = ColumnWidthSetting.FixedWidth;
                    RaisePropertyChanged(() => ColumnWidth);
                }
            }
        }

        public bool IsColumnWidthSpecified => columnWidthSetting == ColumnWidthSetting.FixedWidth;

        /// <summary>
        /// Changing this neither clears nor sets columnFormat.ColumnWidth; switching to Auto leaves
        /// any stored width in place until Save passes the setting on.
        /// </summary>
        public ColumnWidthSetting ColumnWidthSettingValue
        {
            get => columnWidthSetting;
            set
            {
                if (columnWidthSetting != value)
                {
                    columnWidthSetting = value;
                    RaisePropertyChanged(() => ColumnWidthSettingValue);
                    RaisePropertyChanged(() => IsColumnWidthSpecified);
                }
            }
        }

        public bool UseHyperlinks
        {
            get => columnFormat.HyperlinkColumn;
            set
            {
                if (UseHyperlinks != value)
                {
                    columnFormat.HyperlinkColumn = value;
                    RaisePropertyChanged(() => UseHyperlinks);
                }
            }
        }

        /// <summary>
        /// Used to display icons.
        /// </summary>
        public OlapTuple PlacementTuple => columnFormat.PlacementTuple;

        /// <summary>
        /// Provides a hook so the view can display icons.
        /// </summary>
        public string IconPath
        {
            // Value columns get the measures icon; every other column gets the dimension icon.
            get
            {
                string icon = @"pack://application:,,,/QuasaRia.UI.WPF;component/Resources/Icons/UserInterface/Olap/Dimensions/Dimension.png";
                if (IsValueColumn)
                    icon = @"pack://application:,,,/QuasaRia.UI.WPF;component/Resources/Icons/UserInterface/Olap/Dimensions/measures-24.png";

                return icon;
            }
        }

        public bool IsValueColumn { get; private set; }

        public string DataTypeName { get; private set; }

        #endregion

        #region Commands

        public RelayCommand ViewConditionalOverridesCommand { get; private set; }

        #endregion

        #endregion

        public override string Caption
        {
            get
            {
                // Starts from the base caption. When the report has a CaptionsPlugin, the caption
                // is rebuilt from the placement tuple and the plugin's member captions; a null
                // result keeps the base caption.
                var caption = base.Caption;
                
                

                if (report.PluginManager.GetIfExists<CaptionsPlugin>() is CaptionsPlugin captions)
                {
                    caption = CaptionsPlugin.CreateCaptionUsingVariableNames(PlacementTuple,
                        captions.MemberCaptions) ?? caption;
                }

                return caption;
            }
        }

        #region Constructors
        public ColumnFormatViewModel(ColumnFormat format, OlapReport report) :
            base(format, report)
        {
            columnFormat = format;
            // Lazy query over the placement tuple; Any, Count and the DefaultFormat editor each
            // enumerate it again.
            var allDimensions = columnFormat.PlacementTuple.OfType<Dimension>();

            // A tuple with no Dimension element is treated as a value (measure) column.
            IsValueColumn = allDimensions.Any() == false;

            DataTypeName = DetermineDataType(columnFormat, IsValueColumn).Name.StringAfterLast(".");

            columnWidthSetting = columnFormat.ColumnWidth.HasValue ? ColumnWidthSetting.FixedWidth : ColumnWidthSetting.Auto;

            availableValueSelectionTypes = ValueSelectionViewModel.ValueSelectionTypes(IsValueColumn);

            // Worked cases: no dimensions gives Values plus SingleDimensionMembers, one dimension
            // gives SingleDimensionMembers, and two or more give MultipleDimensionMembers. The
            // list is never empty, which the ConditionalFormatViewModel constructor requires.
            var selectionModes = new List<ConditionalFormatSelectionMode>();
            if (IsValueColumn)
                selectionModes.Add(ConditionalFormatSelectionMode.Values);
            if (allDimensions.Count() > 1)
                selectionModes.Add(ConditionalFormatSelectionMode.MultipleDimensionMembers);
            else
                selectionModes.Add(ConditionalFormatSelectionMode.SingleDimensionMembers);

            // The true flag marks this as the default format, so its selection mode cannot be
            // changed in the editor.
            DefaultFormat = new ConditionalFormatViewModel(format.DefaultFormat, true, report,
                AvailableDataFormats(), availableValueSelectionTypes, allDimensions, selectionModes);

            ViewConditionalOverridesCommand = new RelayCommand(
                "View Conditional Overrides",
                new ClaimTypes().Unsecured,
                p => ViewConditionalOverrides(),
                null);
        } 
        #endregion

        #region Methods

        public override void Save()
        {
            // The base save runs first. DefaultFormat.Save then copies the edited style into
            // format.DefaultFormat, and last the width setting is handed over together with the
            // model.
            base.Save();

            DefaultFormat.Save();
            DefaultColumnFormatViewModel.SaveColumnWidth(columnFormat, ColumnWidthSettingValue);
        }

        protected override IEnumerable<DataFormat> AvailableDataFormats()
        {
            var dataFormats = new List<DataFormat>();

            // Falls back to the base Format cast to ColumnFormat when columnFormat is not yet
            // assigned, as happens if this override runs before the constructor body sets it.
            var f = columnFormat ?? (ColumnFormat)Format;

            // Formats come from the container's DataFormatCollection, filtered by the column's
            // data type.
            dataFormats.AddRange(IocContainer.Instance.Get<DataFormatCollection>()
                .DataFormatsForType(DetermineDataType(f, IsValueColumn)));

            return dataFormats.AsEnumerable();
        }

        private void ViewConditionalOverrides()
        {
            var view = IocContainer.Instance.Get<ConditionalFormatCollectionView>();
            var viewModel = new ConditionalFormatCollectionViewModel();

            // Value columns may be conditioned on any dimension in the report, down axis first and
            // then across axis; dimension columns only on the dimensions of their own tuple.
            List<Dimension> allDimensions = new List<Dimension>();
            if (IsValueColumn)
            {
                allDimensions.AddRange(report.DownAxis.Dimensions);
                allDimensions.AddRange(report.AcrossAxis.Dimensions);
            }
            else
            {
                allDimensions.AddRange(PlacementTuple.OfType<Dimension>());
            }

            viewModel.Initialize(columnFormat, report,
                AvailableDataFormats(), allDimensions);

            view.DataContext = viewModel;
            var factory = IocContainer.Instance.Get<UIFactory>();
            // The modal result decides saving: only a true result saves the view's view model, and
            // cancelling discards the edits.
            if (factory.ShowModalView(view, "Conditional Overrides", null, null, null, true, resizeMode: ResizeMode.CanResize))
            {
                view.ViewModel.Save();
            }

        } 
        #endregion
    }
}
