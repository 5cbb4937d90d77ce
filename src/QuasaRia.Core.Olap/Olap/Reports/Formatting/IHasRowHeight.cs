/*
 * A nullable row height that the implementing object exposes for reading and writing.
 */
namespace QuasaRia.Core.Olap.Reports.Formatting
{
    public interface IHasRowHeight
    {
        int? RowHeight { get; set; }
    }
}
