/*
 * A nullable column width that the implementing object exposes for reading and writing.
 */
namespace QuasaRia.Core.Olap.Reports.Formatting
{
    public interface IHasColumnWidth
    {
        int? ColumnWidth { get; set; }
    }
}
