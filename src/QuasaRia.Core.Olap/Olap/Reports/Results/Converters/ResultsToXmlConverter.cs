/*
 * Turns OLAP query results into XML under a fixed namespace: a root element holds one Row element
 * per result row. Each Row has one child per cell, named after the cell's column and holding the
 * cell value's text. ConvertToXml wraps each report's rows in a Report element that carries the
 * report name. Unlike the JSON export, every row and cell is written, including subtotals, hidden
 * columns and hierarchy label rows. Column names come from GenerateCellName and must be valid XML
 * local names.
 */
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Hierarchies;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Reports.Olap.Results;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace QuasaRia.Core.Olap.Reports.Results.Converters
{
    public static class ResultsToXmlConverter
    {
        private const string Namespace = "http://www.reportexport.example/ReportXmlExport";

        /// <summary>
        /// Header names are computed once per result and looked up by each cell's HeaderTuple. That
        /// tuple must be among the headers, or the dictionary throws.
        /// </summary>
        public static XElement ToXml(this OlapQueryResult results)
        {
            var element = new XElement(XName.Get("QuasaRiaReportResult", Namespace));
            var cellNames = new Dictionary<OlapTuple, string>();
            foreach (var dataCellView in results.ResultsView.ColumnHeaders)
            {
                cellNames[dataCellView.Tuple] = GenerateCellName(dataCellView.Tuple);
            }
            foreach (var row in results.ResultsView)
            {
                var rowElement = new XElement(XName.Get("Row", Namespace));
                element.Add(rowElement);
                foreach (var cell in row)
                {
                    var cellElement = new XElement(XName.Get(cellNames[cell.HeaderTuple], Namespace), cell.VariantValue.ToString());
                    rowElement.Add(cellElement);
                }
            }
            return element;
        }

        /// <summary>
        /// Each report's rows go inside its own Report element, not directly under the root.
        /// </summary>
        public static XElement ConvertToXml(IEnumerable<ReportResults> reportAndResultPairs)
        {
            var element = new XElement(XName.Get("QuasaRiaReportResult", Namespace));


            foreach (var reportQueryResult in reportAndResultPairs)
            {
                var xElement = new XElement(XName.Get("Report", Namespace));
                xElement.SetAttributeValue("ReportName", reportQueryResult.Report.Name);
                element.Add(xElement);
                AddReportResults(xElement, reportQueryResult);
            }

            return element;
        }

        /// <summary>
        /// Uses the same row and cell layout as ToXml, written into the given Report element.
        /// </summary>
        private static void AddReportResults(XElement element, ReportResults reportAndResult)
        {
            var cellNames = new Dictionary<OlapTuple, string>();
            foreach (var dataCellView in reportAndResult.Result.ResultsView.ColumnHeaders)
            {
                cellNames[dataCellView.Tuple] = GenerateCellName(dataCellView.Tuple);
            }
            foreach (var row in reportAndResult.Result.ResultsView)
            {
                var rowElement = new XElement(XName.Get("Row", Namespace));
                element.Add(rowElement);
                foreach (var cell in row)
                {
                    var cellElement = new XElement(XName.Get(cellNames[cell.HeaderTuple], Namespace), cell.VariantValue.ToString());
                    rowElement.Add(cellElement);
                }
            }
        }

        /// <summary>
        /// Uses the same member-based naming as the JSON export, with two differences. A tuple with
        /// a Dimension is named after its first dimension with spaces removed, and a blank name
        /// throws instead of getting a placeholder.
        /// </summary>
        private static string GenerateCellName(OlapTuple tuple)
        {
            var result = string.Empty;
            if (tuple.OfType<QuasaRia.Core.Olap.Elements.Dimensions.Dimension>().FirstOrDefault() == null)
            {
                bool containsMembers = false;
                foreach (var m in tuple.OfType<Member>())
                {
                    result += m.Dimension.Name.Replace(" ", "") + "." +
                        m.EvaluateMemberCaption().ToString().Replace(" ", "");
                    result += '-';

                    containsMembers = true;
                }
                if (containsMembers == true)
                {
                    result = result.Remove(result.Length - 1); // remove trailing '-'
                }
            }
            else
            {
                result = tuple.OfType<QuasaRia.Core.Olap.Elements.Dimensions.Dimension>().First().Name.Replace(" ", "");
            }

            if (string.IsNullOrWhiteSpace(result))
            {
                throw new System.InvalidOperationException("Could not determine the name for the cell.");
            }

            // EncodeName escapes characters that XML names don't allow as _xHHHH_ sequences but
            // keeps colons. XName.Get rejects colons in a local name, so they are removed.
            result = XmlConvert.EncodeName(result).Replace(":", string.Empty);

            return result;
        }
    }
}
