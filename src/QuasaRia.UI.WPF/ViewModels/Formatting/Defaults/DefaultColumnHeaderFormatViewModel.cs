/*
 * Default column-header formatting keeps the base DefaultFormatViewModel behaviour and only stores
 * its typed DefaultColumnHeaderFormat.
 */
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.Defaults;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.ViewModels.Formatting.Columns;
using QuasaRia.UI.WPF.ViewModels.Formatting.ConditionalFormatting;
using QuasaRia.UI.WPF.ViewModels.Formatting.DataFormats;
using QuasaRia.UI.WPF.ViewModels.Formatting.Defaults;
using QuasaRia.UI.WPF.Views.Formatting;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using static QuasaRia.Core.Contracts.Contract;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats;
using DataFormat = QuasaRia.Core.Olap.Reports.Formatting.DataFormats.DataFormat;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.Defaults
{
    public class DefaultColumnHeaderFormatViewModel : DefaultFormatViewModel
    {
        private DefaultColumnHeaderFormat defaultColumnHeaderFormat;

        public DefaultColumnHeaderFormatViewModel(DefaultColumnHeaderFormat defaultFormat, OlapReport report)
            : base(defaultFormat, report)
        {
            this.defaultColumnHeaderFormat = defaultFormat;
        }

        /// <summary>
        /// Always yields an empty sequence, unlike the column version, which chooses formats by
        /// value type.
        /// </summary>
        IEnumerable<DataFormat> AvailableDataFormats()
        {
            return Enumerable.Empty<DataFormat>();
        }
    }
}
