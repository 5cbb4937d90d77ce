/*
 * Level row formatting keeps the SingleFormatStyleRowFormatViewModel behaviour and only keeps its
 * typed LevelFormat.
 */
using QuasaRia.Core.Olap.Reports.Formatting.Rows.Hierarchies;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Olap.Reports.Formatting;
using static QuasaRia.Core.Contracts.Contract;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Olap.Reports.Formatting.Rows;
using QuasaRia.Core.Olap.Elements.Members;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.Rows.Hierarchies
{
    public class LevelFormatViewModel : SingleFormatStyleRowFormatViewModel
    {
        /// <summary>
        /// Nothing in this class reads this field.
        /// </summary>
        LevelFormat depthFormat;

        public LevelFormatViewModel(LevelFormat format, OlapReport report)
            : base(format, report)
        {
            this.depthFormat = format;
        }
    }
}
