/*
 * Default cell formatting adds nothing to DefaultFormatViewModel; it only narrows the constructor
 * to a DefaultFormat and report and passes both to the base.
 */
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.Columns;
using QuasaRia.Core.Olap.Reports.Formatting.Conditionals;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats;
using QuasaRia.Core.Olap.Reports.Formatting.Defaults;
using QuasaRia.UI.WPF.ViewModels.Formatting.Columns;
using QuasaRia.UI.WPF.ViewModels.Formatting.ConditionalFormatting;
using QuasaRia.UI.WPF.Views.Formatting;
using System.Windows;

using static QuasaRia.Core.Contracts.Contract;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.UI.WPF.ViewModels.Formatting.Rows;



namespace QuasaRia.UI.WPF.ViewModels.Formatting.Defaults
{
    public class DefaultCellFormatViewModel : DefaultFormatViewModel
    {              
        /// <summary>
        /// All state and saving are left to the base class.
        /// </summary>
        public DefaultCellFormatViewModel(DefaultFormat defaultFormat, OlapReport report)
            : base(defaultFormat, report)
        {

        }
    }
}
