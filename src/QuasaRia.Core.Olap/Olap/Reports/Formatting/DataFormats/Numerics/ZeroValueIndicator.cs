/*
 * How zero values are shown; Inherit is zero and the default.
 */
namespace QuasaRia.Core.Olap.Reports.Formatting.DataFormats.Numerics
{
    public enum ZeroValueIndicator
    {
        Inherit,
        Zero,
        Dash
    }
}
