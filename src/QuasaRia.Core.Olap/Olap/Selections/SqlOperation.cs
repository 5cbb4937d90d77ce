/*
 * How criteria combine, with Description text per choice; AND is zero.
 */
using System.ComponentModel;

namespace QuasaRia.Core.Olap.Selections
{
    public enum SqlOperation
    {
        [Description("All Criteria Must Match")]
        AND,
        [Description("One or More Criteria Must Match")]
        OR
    }

}
