/*
 * Turns one or more report results into a GeneratedFile that holds a name, the requested file type
 * and the encoded bytes. The single-result overload wraps its argument in a one-element array and
 * passes it to the sequence overload. That overload picks a file name and then switches on the
 * type to one of three private builders. Excel bytes come from ExcelInterop, while JSON and XML
 * text from the results converters is encoded as UTF-8.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using QuasaRia.Core.Helpers.Excel;
using QuasaRia.Core.Olap.Reports.Results.Converters;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Scheduler;

namespace QuasaRia.Core.Helpers.Exporting
{
    public static class ReportResultToFileHelper
    {
        #region Public methods

        public static GeneratedFile CreateFile(ReportResults reportAndResultPair, GenerationFileType fileType, string filename = null)
        {
            return CreateFile(new[] { reportAndResultPair }, fileType, filename);
        }

        public static GeneratedFile CreateFile(IEnumerable<ReportResults> reportAndResultPairs, GenerationFileType fileType, string fileName = null)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                // With no name given, the name comes from the first result's report name via
                // ExcelInterop.ToWorksheetName. An empty sequence makes First throw here, before
                // any content is built.
                fileName = ExcelInterop.ToWorksheetName(reportAndResultPairs.First().Report.Name);
            }

            byte[] content;
            switch (fileType)
            {
                case GenerationFileType.Excel:
                    content = CreateExcelFile(reportAndResultPairs);
                    break;

                case GenerationFileType.Json:
                    content = CreateJsonFile(reportAndResultPairs);
                    break;
                case GenerationFileType.Xml:
                    content = CreateXmlFile(reportAndResultPairs);
                    break;
                default:
                    // Any GenerationFileType value other than Excel, Json and Xml throws
                    // NotSupportedException, with the value's name as the message.
                    throw new NotSupportedException(fileType.ToString());
            }

            return new GeneratedFile(fileName, fileType, content);
        }

        #endregion

        #region Private methods

        private static byte[] CreateExcelFile(IEnumerable<ReportResults> reportAndResultPairs)
        {
            // The empty lambda fills the two-argument callback parameter and discards every call
            // made to it.
            return ExcelInterop.WriteToByteArray(reportAndResultPairs, (i, s) => { });
        }

        private static byte[] CreateJsonFile(IEnumerable<ReportResults> reportAndResultPairs)
        {
            string json = ResultsToJsonConverter.ConvertToJson(reportAndResultPairs);
            return Encoding.UTF8.GetBytes(json);
        }

        private static byte[] CreateXmlFile(IEnumerable<ReportResults> reportAndResultPairs)
        {
            XElement doc = ResultsToXmlConverter.ConvertToXml(reportAndResultPairs);

            // SaveOptions.None indents the output. XElement.ToString writes no XML declaration, so
            // the bytes start at the root element.
            string xml = doc.ToString(SaveOptions.None);
            return Encoding.UTF8.GetBytes(xml);
        }

        #endregion
    }
}
