namespace QuasaRia.Excel.AddIn.Models
{
    public enum DrillToReportDestination
    {
        /// <summary>
        /// Picks where a drill-down report is written: a new workbook or a new sheet.
        /// </summary>
        NewWorkbook,
        NewWorksheet
    }
}
