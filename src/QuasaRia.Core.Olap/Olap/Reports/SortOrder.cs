/*
 * Names the sort directions; Unspecified is displayed as "Not Specified".
 */
using System.ComponentModel;

namespace QuasaRia.Core.Olap.Reports
{
    public enum SortOrder
    {
        [Description("Not Specified")]
        Unspecified,
        Ascending,
        Descending
    }
}
