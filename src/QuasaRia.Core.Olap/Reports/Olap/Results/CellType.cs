/*
 * Whether a result cell is a Label or a Value; Label is zero.
 */
namespace QuasaRia.Core.Reports.Olap.Results
{
    public enum CellType
    {
        Label,
        Value
    }
}
