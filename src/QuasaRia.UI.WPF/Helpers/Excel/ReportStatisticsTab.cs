using QuasaRia.Core.Statistics;
using System.Collections.Generic;

namespace QuasaRia.UI.WPF.Helpers.Excel
{
    /// <summary>
    /// One worksheet of an exported report statistics workbook: its name, the statistic giving the
    /// header labels, and the statistics written one per row.
    /// </summary>
    public class ReportStatisticsTab
    {
        public string WorksheetName { get; set; }

        public IResultStatistic HeaderStatistic { get; set; }

        public IEnumerable<IResultStatistic> Statistics { get; set; }
    }
}
