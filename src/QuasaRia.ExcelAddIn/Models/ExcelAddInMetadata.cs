/*
 * Holds the add-in state that is stored in a workbook: its saved reports, its workbook options and
 * its linked filter sets. Only the private fields marked JsonProperty are written to JSON under
 * OptIn, so the public properties are not written a second time.
 */
using Newtonsoft.Json;
using QuasaRia.Excel.AddIn.Models.LinkedFilters;
using System.Collections.Generic;

namespace QuasaRia.Excel.AddIn.Models
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class ExcelAddInMetadata
    {
        /// <summary>
        /// Each field starts out non-empty. Deserialize's legacy path builds this object with only
        /// the reports set, and then calls LinkedFilterSets without checking it for null.
        /// </summary>
        [JsonProperty]
        private List<SerializedExcelReport> serializedExcelReports = new List<SerializedExcelReport>();
        [JsonProperty]
        private ExcelAddInWorkbookOptions excelAddInWorkbookOptions = new ExcelAddInWorkbookOptions();
        [JsonProperty]
        private LinkedFilterSets linkedFilterSets = new LinkedFilterSets();

        public List<SerializedExcelReport> SerializedExcelReports { get => serializedExcelReports; set => serializedExcelReports = value; }
        public ExcelAddInWorkbookOptions ExcelAddInWorkbookOptions { get => excelAddInWorkbookOptions; set => excelAddInWorkbookOptions = value; }
        public LinkedFilterSets LinkedFilterSets { get => linkedFilterSets; set => linkedFilterSets = value; }
    }
}
