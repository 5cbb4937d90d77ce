/*
 * Creates an IOlapEngine from a ReportSpec.
 */
namespace QuasaRia.Core.Reports.Olap
{
    public interface IReportEngineFactory
    {
        IOlapEngine CreateEngine(ReportSpec reportSpec);
    }
}
