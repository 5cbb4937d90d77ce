/*
 * Wraps one ColumnHeaderFormat for the WPF formatting UI. It exposes the header's placement tuple,
 * a fixed header icon, a caption and a FormatStyleViewModel over the header's FormatStyle. The
 * constructor treats the header as belonging to a value column when the tuple holds no Dimension,
 * and records the data type name. No data formats are offered, so the style editor is built with
 * an empty list. Save writes style edits back after the base save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Olap.Reports.Formatting.Conditionals;
using QuasaRia.UI.WPF.ViewModels.Formatting.ConditionalFormatting;
using QuasaRia.UI.WPF.ViewModels.Columns;
using QuasaRia.UI.WPF.ViewModels.Selections.ValueSelections;
using QuasaRia.Core.Reports.Olap.Columns;
using QuasaRia.Core.Olap.Reports.Formatting.Columns;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Views.Formatting;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.Columns
{
	[System.Diagnostics.DebuggerDisplay("{PlacementTuple.ElementUniqueNames}")]
	public class ColumnHeaderFormatViewModel : FormatViewModel
    {
        #region Properties

        #region Override Properties

        /// <summary>
        /// The model being edited, also passed to the base constructor.
        /// </summary>
        protected ColumnHeaderFormat columnHeaderFormat;

        #endregion

        #region View Model Properties

        private IEnumerable<AvailableValueSelectionTypeViewModel> availableValueSelectionTypes;

        #endregion

        #region Model Properties

        /// <summary>
        /// Used to display icons.
        /// </summary>
        public OlapTuple PlacementTuple => columnHeaderFormat.PlacementTuple;

        /// <summary>
        /// Provides a hook so the view can display icons.
        /// </summary>
        public string IconPath =>
            @"pack://application:,,,/QuasaRia.UI.WPF;component/Resources/Icons/UserInterface/Formatting/Columns/column-header-24.png";

        public bool IsValueColumn { get; private set; }

        public string DataTypeName { get; private set; }

        #endregion

        #endregion

        /// <summary>
        /// Uses the same rule as the column caption: the CaptionsPlugin caption built from variable
        /// names wins when the plugin exists and returns non-null; otherwise the base caption is
        /// kept.
        /// </summary>
        public override string Caption
        {
            get
            {
                string caption = base.Caption;


                if (report.PluginManager.GetIfExists<CaptionsPlugin>() is CaptionsPlugin captions)
                {
                    caption = CaptionsPlugin.CreateCaptionUsingVariableNames(PlacementTuple,
                        captions.MemberCaptions) ?? caption;
                }

                return caption;
            }
        }

        #region Constructors
        public ColumnHeaderFormatViewModel(ColumnHeaderFormat format, OlapReport report) :
            base(format, report)
        {
            columnHeaderFormat = format;
            var allDimensions = columnHeaderFormat.PlacementTuple.OfType<Dimension>();

            // True when the placement tuple contains no Dimension element.
            IsValueColumn = allDimensions.Any() == false;

            DataTypeName = DetermineDataType(columnHeaderFormat, IsValueColumn).Name.StringAfterLast(".");

            availableValueSelectionTypes = ValueSelectionViewModel.ValueSelectionTypes(IsValueColumn);

            var selectionModes = new List<ConditionalFormatSelectionMode>();
            if (IsValueColumn)
                selectionModes.Add(ConditionalFormatSelectionMode.Values);
            if (allDimensions.Count() > 1)
                selectionModes.Add(ConditionalFormatSelectionMode.MultipleDimensionMembers);
            else
                selectionModes.Add(ConditionalFormatSelectionMode.SingleDimensionMembers);

            // Receives the empty sequence from AvailableDataFormats and false as its last
            // argument.
            FormatStyleViewModel = new FormatStyleViewModel(columnHeaderFormat.FormatStyle,
                AvailableDataFormats(), report, false);
        } 
        #endregion

        #region Methods

        public FormatStyleViewModel FormatStyleViewModel { get; private set; }

        /// <summary>
        /// Alias for FormatStyleViewModel; both return the same instance.
        /// </summary>
        public FormatStyleViewModel FormatStyle => FormatStyleViewModel;

        public override void Save()
        {
            // The base save runs before the style view model is saved.
            base.Save();

            FormatStyleViewModel.Save();
        }

        /// <summary>
        /// Headers offer no data formats, so this always yields an empty sequence.
        /// </summary>
        protected override IEnumerable<DataFormat> AvailableDataFormats()
        {
            return Enumerable.Empty<DataFormat>();
        } 

        #endregion
    }
}
