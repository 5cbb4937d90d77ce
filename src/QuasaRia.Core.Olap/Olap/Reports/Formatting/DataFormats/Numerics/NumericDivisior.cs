/*
 * Numeric scale choices; One is declared last, so its value is 3, after Millions.
 */
namespace QuasaRia.Core.Olap.Reports.Formatting.DataFormats.Numerics
{
    public enum NumericDivisior
    {
        Inherit,
        Thousands,
        Millions
        , One
    }
}
