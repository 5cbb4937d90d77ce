/*
 * Gives cell format view models a common abstract type over FormatViewModel, so derived classes
 * take all their state and behaviour from that base through this pass-through constructor.
 */
using QuasaRia.UI.WPF.ViewModels.Formatting.ConditionalFormatting;
using QuasaRia.Core.Olap.Reports.Formatting.Cells;
using QuasaRia.UI.WPF.ViewModels.Selections.ValueSelections;
using QuasaRia.Core.Olap.Reports.Formatting.Conditionals;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Columns;
using QuasaRia.Core.Olap.Reports.Formatting.Rows;
using QuasaRia.Core.Olap.Reports.Formatting.Columns;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Reports.Olap.Plugins;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.Cells
{
    /// <summary>
    /// Shared base for cell format view models. It adds no members of its own; everything comes
    /// from FormatViewModel.
    /// </summary>
    public abstract class CellFormatViewModel : FormatViewModel
    {
        
        #region Commands
        #endregion

        #region Constructors 

        /// <summary>
        /// Although public, this constructor can only be called from derived classes because the
        /// type is abstract; it accepts any Format, not a cell-specific one, and hands both
        /// arguments straight to the base constructor.
        /// </summary>
        public CellFormatViewModel(QuasaRia.Core.Olap.Reports.Formatting.Format format, QuasaRia.Core.Reports.Olap.OlapReport report) : base(format, report)
        {
        } 
        #endregion
    }
}
