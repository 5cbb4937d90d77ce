/*
 * Saves the workbook's reports, options and linked filter sets as JSON on a very hidden metadata
 * worksheet, and reads them back. Serialize writes the JSON in chunks down column A from A2. A1
 * holds an encrypted header that records the chunk count, a SHA-512 checksum of the full JSON and
 * a format version. Deserialize decrypts A1, uses the count to rejoin the chunks and rejects the
 * content if the checksum differs. It then drops reports and linked filters whose worksheets no
 * longer exist.
 */
using QuasaRia.Core.Serialization;
using QuasaRia.Core.Validation;
using Microsoft.Extensions.Logging;
using QuasaRia.Core.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Serialization;
using QuasaRia.Excel.AddIn.Helpers;
using QuasaRia.Excel.AddIn.Models;
using QuasaRia.Excel.AddIn.Models.LinkedFilters;
using QuasaRia.Excel.AddIn.ViewModels;
using Microsoft.Office.Interop.Excel;
using VSTOContrib.Core.Extensions;
using QuasaRia.UI.WPF.Helpers.Excel;
using Newtonsoft.Json;
using Action = System.Action;
using Contract = QuasaRia.Core.Contracts.Contract;

namespace QuasaRia.Excel.AddIn.Serialization
{
    public class ExcelReportSerializer
    {
        /// <summary>
        /// Length used to split the serialized JSON into pieces, one piece per cell.
        /// </summary>
        private const int MaxCellContentLength = 8192;
        /// <summary>
        /// Written into the header. When reading, a version above zero means the full
        /// ExcelAddInMetadata format, and zero means the legacy format that held only a report
        /// list.
        /// </summary>
        private const int MetadataSheetVersion = 1;

        private readonly Workbook workbook;
        private readonly ILogger<ExcelReportSerializer> logger;

        /// <summary>
        /// Runs SerializationHelper.ConfigureObsoleteTypes for T in its constructor, so every
        /// instance is configured before Deserialize is called on it.
        /// </summary>
        private class ExcelMetadataSerializer<T> : QuasaRia.Core.Serialization.Serializer<T>
        {
            public ExcelMetadataSerializer()
            {
                SerializationHelper.ConfigureObsoleteTypes<T>(this);
            }
        }

        /// <summary>
        /// Header record stored in cell A1. Its ToString leaves out CheckSum, so the debug log
        /// shows only the count and the version.
        /// </summary>
        private class SerializedReportSecurityInfo
        {
            public int CellCount { get; set; }
            public string CheckSum { get; set; }
            public int Version { get; set; }

            public override string ToString()
            {
                return $"CellCount: {CellCount}" + $"  Version: {Version}";
            }
        }

        /// <summary>
        /// Key passed to Encrypt when the header is written and to Decrypt when it is read. Both
        /// sides must use the same value.
        /// </summary>
        private string Stuff => "ENCRYPTION_KEY_PLACEHOLDER";

        public ExcelReportSerializer(Workbook workbook)
        {
            Contract.RequiresNotNull(workbook, nameof(workbook));
            this.workbook = workbook;
            logger = IocContainer.Instance.Get<ILogger<ExcelReportSerializer>>();
        }

        /// <summary>
        /// If no report is left on an existing worksheet, the metadata sheet is deleted instead of
        /// being written.
        /// </summary>
        internal void Serialize(IEnumerable<ExcelReportViewModel> viewModels, ExcelAddInWorkbookOptions options, LinkedFilterSets linkedFilterSets)
        {
            Contract.RequiresNotNull(viewModels, nameof(viewModels));
            Contract.RequiresNotNull(options, nameof(options));

            // Keeps only view models whose worksheet still exists in the workbook, so no saved
            // report points to a missing sheet.
            var list = new List<ExcelReportViewModel>();

            foreach (var vm in viewModels)
            {
                try
                {
                    if (WorkbookUtils.HasWorksheet(vm.Worksheet.Resource.Name, workbook))
                        list.Add(vm);
                }
                catch (COMException)
                {
                    // Ignore - this will happen if you delete an excel sheet.
                }
                
            }

            logger.LogDebug($"Serializing the QuasaRia reports into the metadata worksheet. Report Count: {list.Count()}");

            if (list.Any())
            {
                var wrapper = ExcelHelpers.GetMetadataSheet(workbook).WithComCleanup();

                // Creating the metadata sheet can change the active sheet. The sheet that was
                // active before is remembered and activated again so the user's view stays the
                // same.
                if (wrapper.Resource == null)
                {
                    Worksheet initialActiveSheet = workbook.ActiveSheet;

                    wrapper = ExcelHelpers.CreateMetadataSheet(workbook).WithComCleanup();

                    initialActiveSheet?.Activate();
                }

                try
                {
                    // Very hidden sheets cannot be unhidden from the normal Excel sheet menu. This
                    // is set on every save, including when the sheet already existed.
                    wrapper.Resource.Visible = XlSheetVisibility.xlSheetVeryHidden;

                    var serializedReports = new List<SerializedExcelReport>();

                    foreach (var viewModel in list)
                    {
                        SerializedExcelReport serializedReport = new SerializedExcelReport
                        {
                            Location = viewModel.ReportLocation,
                            ReportId = viewModel.Report.Id,
                            ReportVersion = viewModel.ReportVersion,
                            Selections = viewModel.Report.Selections,
                            WorksheetName = viewModel.Worksheet.Resource.Name,
                            ReportName = viewModel.Report.Name,
                            ReportControlPaneLocation = viewModel.ReportControlPaneLocation,
                            ReportControlPaneHeight = viewModel.ReportControlPaneHeight,
                            ReportControlPaneWidth = viewModel.ReportControlPaneWidth,
                            IsIncludedInRunAll = viewModel.IsIncludedInRunAll,
                            PlanningData = viewModel.PlanningData,
                            DateLastSavedInExcel = DateTime.UtcNow
                        };

                        serializedReports.Add(serializedReport);
                    }

                    var excelReportMetadata = new ExcelAddInMetadata
                    {
                        SerializedExcelReports = serializedReports,
                        ExcelAddInWorkbookOptions = options,
                        LinkedFilterSets = linkedFilterSets
                    };

                    // The whole metadata object is serialized as one JSON string. The checksum
                    // below is computed over this exact string.
                    var serializedContent = JsonConvert.SerializeObject(excelReportMetadata, JsonSettings());

                    logger.LogDebug($"Serialized Content Length: {serializedContent.Length}");
                    var splitContent = serializedContent.SplitOnLength(MaxCellContentLength).ToList();

                    logger.LogDebug($"Split serialized content into {splitContent.Count} chunks.");

                    // Row 0 is kept for the header and rows 1 to n hold the chunks. For example,
                    // three chunks give a 4x1 array, rangeTo becomes 4 and the block is written to
                    // A1:A4.
                    var contentArray = new object[splitContent.Count + 1, 1];
                    int rangeTo = splitContent.Count + 1;

                    int cellCounter = 1;
                    foreach (var chunk in splitContent)
                    {
                        contentArray[cellCounter, 0] = chunk;
                        cellCounter++;
                    }

                    var secInfo = new SerializedReportSecurityInfo
                    {
                        CellCount = splitContent.Count,
                        CheckSum = serializedContent.Sha512Hash(),
                        Version = MetadataSheetVersion
                    };

                    var encryptedInfo = JsonConvert.SerializeObject(secInfo, JsonSettings()).Encrypt(Stuff);

                    // The header is filled in last because it needs the chunk count and the
                    // checksum. It is encrypted so that its contents are not stored as plain JSON.
                    contentArray[0, 0] = encryptedInfo;

                    var wsheet = wrapper.Resource;
                    var fromCell = wsheet.Cells[1, 1];
                    var toCell = wsheet.Cells[rangeTo, 1];

                    // Writes the whole two-dimensional array to the worksheet in one assignment.
                    // Cells below the new last row are not cleared, and Deserialize ignores them
                    // because it reads only CellCount chunks.
                    wsheet.Range [fromCell, toCell].Value = contentArray;
                }
                finally
                {
                    // Disposed in finally so the worksheet wrapper is released even when writing
                    // fails.
                    wrapper.Dispose();
                }

                logger.LogDebug($"Finished serializing the QuasaRia reports into the metadata worksheet. Report Count: {list.Count()}");

                return;
            }
            
            // Reached only when there are no reports left. A COMException while deleting is logged
            // and not thrown.
            try
            {
                ExcelHelpers.DeleteMetadataWorksheet(workbook);
            }
            catch (COMException comEx)
            {
                logger.LogError(comEx, $"An unexpected error occurred when trying to delete the QuasaRia metadata sheet.");
            }
        }

        /// <summary>
        /// Returns an empty default metadata object when there is no metadata sheet or A1 is blank.
        /// The callback runs only when A1 has content, before anything is decrypted. It throws
        /// InvalidOperationException if the checksum does not match.
        /// </summary>
        public ExcelAddInMetadata Deserialize(Action initializeQuasaRiaAction)
        {
            var excelAddInMetadata = new ExcelAddInMetadata();

            var metadataSheet = ExcelHelpers.GetMetadataSheet(workbook);

            if (metadataSheet != null)
            {
                var cell = metadataSheet.Cells[1, 1];
                // Text gives the displayed string of the cell, so an empty cell reads as blank
                // rather than null.
                var secInfoText = (string) ((Range)cell).Text;

                if (!string.IsNullOrWhiteSpace(secInfoText))
                {
                    initializeQuasaRiaAction();

                    logger.LogDebug("Found metadata worksheet.");

                    var securityInfoJson = secInfoText.Decrypt(Stuff);
                    var securityInfo = JsonConvert.DeserializeObject<SerializedReportSecurityInfo>(securityInfoJson, JsonSettings());
                    
                    logger.LogDebug($"Deserialized security info: {securityInfo}");

                    // Reads the chunks from A2 down to row 1 + CellCount, as the header records.
                    var serializedMetadata = CollectSerializedMetadata(metadataSheet, securityInfo);
                    
                    // The rejoined JSON is hashed the same way it was when saved. Any edit, a lost
                    // chunk or a wrong count in the header gives a mismatch, and then nothing is
                    // loaded.
                    if(securityInfo.CheckSum != serializedMetadata.Sha512Hash())
                    {
                        logger.LogError("Checksum in deserialized security info doesn't match the meta data.");
                        throw new InvalidOperationException("QuasaRia metadata in the workbook is not valid. Reports will not be loaded due to security considerations.");
                    }

                    IEnumerable<ValidationMessage> validationMessages;

                    // Version-0 content is a bare report list. It is wrapped in a new metadata
                    // object, so options and linked filters keep their default values.
                    if(securityInfo.Version > 0)
                    {
                        excelAddInMetadata = new ExcelMetadataSerializer<ExcelAddInMetadata>().Deserialize(serializedMetadata, out validationMessages);
                    }
                    else
                    {
                        // Legacy mode
                        var legacyReportsList = new ExcelMetadataSerializer<IEnumerable<SerializedExcelReport>>().Deserialize(serializedMetadata, out validationMessages);
                        excelAddInMetadata = new ExcelAddInMetadata 
                        {
                            SerializedExcelReports = legacyReportsList.ToList()
                        };
                    }

                    // Reports saved for worksheets that have since been renamed or deleted are
                    // dropped here, even if they passed the checksum.
                    var worksheetNames = WorkbookUtils.WorksheetNames(workbook);

                    excelAddInMetadata.SerializedExcelReports = excelAddInMetadata.SerializedExcelReports
                        .Where(excelReport => worksheetNames.Contains(excelReport.WorksheetName))
                        .ToList();

                    // Remove linked filters for worksheets that don't exist in this workbook.
                    excelAddInMetadata.LinkedFilterSets.RemoveFiltersNotForWorksheets(worksheetNames);

                    logger.LogDebug($"Finished deserializing {excelAddInMetadata.SerializedExcelReports.Count()} QuasaRia reports.");
                }
            }

            return excelAddInMetadata;
        }

        /// <summary>
        /// Rows are 1-based here because the arrays Excel returns from Range.Value start at index
        /// 1, unlike the 0-based array used when writing.
        /// </summary>
        private static string CollectSerializedMetadata(Worksheet metadataSheet, SerializedReportSecurityInfo securityInfo)
        {
            object fromCell = metadataSheet.Cells[2, 1];
            object toCell = metadataSheet.Cells[1 + securityInfo.CellCount, 1];

            dynamic cells = metadataSheet.Range[
                fromCell, toCell];

            var sb = new StringBuilder();

            // A range of one cell returns a single value, not an array, through Range.Value, so
            // that case is read as a string directly.
            if (securityInfo.CellCount == 1)
            {
                string cellContent = cells.Value;
                sb.Append(cellContent);
            }
            else
            {
                // Blank or whitespace entries are skipped, so only non-empty chunks are joined
                // back together in row order.
                object[,] content = cells.Value;

                for (int row = 1; row <= securityInfo.CellCount; row++)
                {
                    string cellContent = (string)content[row, 1];

                    if (!string.IsNullOrWhiteSpace(cellContent))
                        sb.Append(cellContent);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds a new default settings object on each call. Serialize uses it for both the
        /// content and the header, and Deserialize uses it for the header.
        /// </summary>
        private JsonSerializerSettings JsonSettings()
        {
            return QuasaRia.Core.Serialization.Serializer<object>.CreateDefaultSettings();
        }
    }
}
