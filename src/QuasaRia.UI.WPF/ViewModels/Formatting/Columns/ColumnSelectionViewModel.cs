/*
 * Builds a checkable list of the report's columns that have no column format yet. The caller picks
 * new columns to format and reads them back through SelectedColumns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Olap.Reports.Formatting.Conditionals;
using System.Collections.ObjectModel;
using QuasaRia.UI.WPF.ViewModels.Formatting.ConditionalFormatting;
using QuasaRia.UI.WPF.ViewModels.Columns;
using QuasaRia.UI.WPF.ViewModels.Selections.ValueSelections;
using QuasaRia.Core.Reports.Olap.Columns;
using QuasaRia.Core.Olap.Reports.Formatting.Columns;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Dimensions;
using System.Windows;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Contracts;
using Dimension = QuasaRia.Core.Olap.Elements.Dimensions.Dimension;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.Columns
{
    public class ColumnSelectionViewModel : QuasaRiaViewModel
    {
        #region Properties

        #region View Model Properties

        public ObservableCollection<ColumnViewModel> Columns { get; } = new ObservableCollection<ColumnViewModel>();

        #endregion

        #region Model Properties

        /// <summary>
        /// Re-evaluated on each enumeration, so it reflects the current IsSelected flags.
        /// </summary>
        public IEnumerable<ColumnViewModel> SelectedColumns => Columns.Where(c => c.IsSelected);

        #endregion

        #endregion

        #region Constructors 
        #endregion

        #region Methods

        /// <summary>
        /// Both arguments must be non-null. Calling again clears and rebuilds the list.
        /// </summary>
        public void SetReport(OlapReport report, IEnumerable<OlapTuple> existingColumnFormatTuples)
        {
            Contract.RequiresNotNull(report, nameof(report));
            Contract.RequiresNotNull(existingColumnFormatTuples, nameof(existingColumnFormatTuples));

            Columns.Clear();

            // Keyed by tuple for lookup; duplicate tuples in the input make ToDictionary throw.
            var existingTuples = existingColumnFormatTuples.ToDictionary(t => t, t => t);

            var captions = report.PluginManager.GetIfExists<CaptionsPlugin>();

            foreach (var e in report.ColumnDefinitions)
            {
                if (existingTuples.ContainsKey(e.Tuple) == false)
                {
                    string caption = null;
                    if (captions != null)
                    {
                        // Without a CaptionsPlugin the caption passed on stays null.
                        caption = captions.GetColumnCaption(e.Tuple);
                    }
                    // A clone of the definition is passed, not the report's own instance.
                    Columns.Add(new ColumnViewModel(
                        (ColumnDefinition)e.Clone(), caption, report));
                }
            }
        }

        #endregion
    }
}
