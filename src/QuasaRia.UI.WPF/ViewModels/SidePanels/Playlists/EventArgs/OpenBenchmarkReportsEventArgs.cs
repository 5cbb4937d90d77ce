namespace QuasaRia.UI.WPF.ViewModels.SidePanels.Playlists.EventArgs
{
    /// <summary>
    /// Event args for opening the benchmark report as the main view of the report.
    /// </summary>
    public class OpenBenchmarkReportsEventArgs : OpenReportsEventArgs { }
}
