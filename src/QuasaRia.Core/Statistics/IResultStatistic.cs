/*
 * Exposes a statistic as an array of header labels and an array of column values.
 */
namespace QuasaRia.Core.Statistics
{
    public interface IResultStatistic
    {
        object[] HeaderLabels();

        object[] ToColumnArray();
    }
}
