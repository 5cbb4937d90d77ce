/*
 * Kinds of report column: three dimension kinds and Value.
 */
namespace QuasaRia.Core.Reports.Olap.Columns
{
    public enum ColumnType
    {
        DataDimension,
        AttributeDimension,
        MeasuresDimension,
        Value
    }
}
