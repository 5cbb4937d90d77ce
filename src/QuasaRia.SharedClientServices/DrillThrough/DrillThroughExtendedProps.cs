/*
 * Pairs a drill through with display extras: a short code and, where one resolves, the module of
 * its target report.
 */
using QuasaRia.Core.Olap.Reports.DrillThroughs;
using QuasaRia.Core.Olap.Schema.Modules;

namespace QuasaRia.SharedClientServices.DrillThrough
{
    public class DrillThroughExtendedProps
    {
        public DrillThroughBase DrillThrough { get; set; }

        /// <summary>
        /// Not always set
        /// </summary>
        public Module Module { get; set; }

        public string ShortCode { get; set; }
    }
}
