namespace QuasaRia.Core.Reports.ReportProgress
{
    /// <summary>
    /// Receives progress of a report run.
    /// </summary>
    public interface INotifyProgress
    {
    }
}
