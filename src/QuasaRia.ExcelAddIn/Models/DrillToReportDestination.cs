namespace QuasaRia.Excel.AddIn.Models
{
    /// <summary>
    /// Defines where reports should be opened when drilled into.
    /// Picks where a drill-down report is written: a new workbook or a new sheet.
    /// </summary>
    public enum DrillToReportDestination
    {
        /// <summary>
        /// Starts at 1, so an uninitialized value of 0 is not a valid destination.
        /// </summary>
        CurrentWorkbook = 1,
        NewWorkbook = 2,
        NewWorksheet
    }
}
