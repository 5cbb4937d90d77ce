/*
 * Per-report field explorer setting on report open; InheritFromCube is zero and so the default.
 */
using System.ComponentModel;

namespace QuasaRia.Core.Olap.Reports.FieldExplorer
{
    public enum FieldExplorerVisibilitySetting
    {
        [Description("Inherit from Cube")] InheritFromCube,
        [Description("Show on Report Open")] Show,
        [Description("Hide on Report Open")] Hide
    }
}
