/*
 * Four pane sides; Right comes first, so it is the default value (0).
 */
namespace QuasaRia.Excel.AddIn.SidePanels
{
    public enum ReportControlPaneLocation
    {
        Right,
        Top,
        Left,
        Bottom
    }
}
