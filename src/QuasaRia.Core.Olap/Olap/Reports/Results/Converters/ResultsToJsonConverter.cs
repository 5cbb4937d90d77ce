/*
 * Turns an OLAP query result, or a set of named report results, into JSON text. Both entry points
 * pass each result through GenerateRowData. It names every column from its header tuple and
 * flattens the visible rows into Row objects that hold column/value cells. Depending on its flags,
 * it drops subtotals, hierarchy label rows, and hidden and whitespace columns. The rows are then
 * serialized with JsonRowConverter, which writes each Row as one flat JSON object keyed by column
 * name rather than as a nested Cells list. A single result gives a document with a Rows array,
 * while several results give a Reports array of documents that also carry the report name.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Hierarchies;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Results.Grid;
using QuasaRia.Core.Olap.Reports.Results.Grouping;
using QuasaRia.Core.Reports.Olap.Results;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace QuasaRia.Core.Olap.Reports.Results.Converters
{
    public static class ResultsToJsonConverter
    {
        /// <summary>
        /// Takes a OlapQueryResult object as input and converts it to JSON then returns the stringified JSON
        /// </summary>
        public static string ToJson(this OlapQueryResult results, bool supressSubtotals = false)
        {
            // supressSubtotals is passed through as given, so by default this path keeps subtotal
            // rows and columns. Hidden and whitespace columns are still dropped by
            // GenerateRowData's own default.
            Document document = new Document
            {
                Rows = GenerateRowData(results, supressSubtotals)
            };
            // The converter is passed straight to the serializer, so it applies to each Row inside
            // the document's Rows list.
            return JsonConvert.SerializeObject(document, new JsonRowConverter());
        }

        /// <summary>
        /// Each report is converted with GenerateRowData's defaults, so subtotals, hidden columns
        /// and whitespace columns are left out here.
        /// </summary>
        public static string ConvertToJson(IEnumerable<ReportResults> reportAndResultPairs)
        {
            var multipleReportDocument = new MultipleReportDocument();
            multipleReportDocument.Reports = new List<DocumentWithReportName>();

            foreach (var reportQueryResult in reportAndResultPairs)
            {
                var document = new DocumentWithReportName
                {
                    ReportName = reportQueryResult.Report.Name,
                    Rows = GenerateRowData(reportQueryResult.Result)
                };

                multipleReportDocument.Reports.Add(document);
            }
            

            // The Row converter goes into the settings so that it reaches the rows nested inside
            // each entry of Reports.
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.Converters.Add(new JsonRowConverter());
            settings.DefaultValueHandling = DefaultValueHandling.Include;

            return JsonConvert.SerializeObject(multipleReportDocument, settings);
        }


        /// <summary>
        /// Holds one output field: column becomes the JSON key, and value is either a decimal for
        /// value cells or a string with quotes removed. JsonRowConverter reads both fields
        /// directly.
        /// </summary>
        internal class Cell
        {
            /// <summary>
            /// The JsonProperty attributes make Newtonsoft.Json include these non-public members,
            /// which it would otherwise skip.
            /// </summary>
            [JsonProperty]
            internal string column;

            [JsonProperty]
            internal object value;
        }

        internal class Row
        {
            [JsonProperty]
            internal List<Cell> Cells = new List<Cell>();
        }

        internal class Document
        {
            [JsonProperty]
            internal List<Row> Rows = new List<Row>();
        }

        /// <summary>
        /// Adds the report's name beside the Rows list inherited from Document, for the
        /// multi-report output.
        /// </summary>
        internal class DocumentWithReportName : Document
        {
            [JsonProperty]
            internal string ReportName { get; set; }
        }

        internal class MultipleReportDocument
        {
            [JsonProperty]
            internal List<DocumentWithReportName> Reports { get; set; }
        }

        /// <summary>
        /// Writes each Row as a hand-built flat object such as {"Region":"North","Sales":1250.5}
        /// and does not support reading.
        /// </summary>
        internal class JsonRowConverter : JsonConverter
        {
            #region Overrides of JsonConverter

            /// <summary>
            /// Determine if this converter can convert an object to JSON.
            /// </summary>
            /// <param name="objectType">Type of the object that needs to be converted to JSON.</param>
            /// <returns>True if this JSON converter can convert the object, otherwise, false.</returns>
            public override bool CanConvert(System.Type objectType)
            {
                // Only Row is handled here, so documents, lists and strings go through normal
                // serialization.
                return objectType == typeof(Row);
            }

            /// <summary>
            /// Converts an object to a JSON string token.
            /// </summary>
            /// <param name="writer">JSON writer.</param>
            /// <param name="value">Value that will be converted to JSON.</param>
            /// <param name="serializer">Serializer that can be used to serialize inner types that require an existing parent object in a JSON hierarchy.</param>
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                // The token is only used to test the shape. A Row becomes an Object token through
                // its Cells field, so the hand-built branch below is the usual path.
                JToken token = JToken.FromObject(value);

                if (token.Type != JTokenType.Object)
                {
                    token.WriteTo(writer);
                }
                else
                {
                    var row = (Row)value;
                    var sb = new StringBuilder();

                    sb.Append('{');

                    foreach (var cell in row.Cells)
                    {
                        // Quotes were stripped from names and strings when the rows were built,
                        // and other characters such as backslashes are escaped here.
                        sb.Append('"');
                        sb.Append(EscapeJson(cell.column));
                        sb.Append("\":");
                        if (cell.value is string)
                        {
                            sb.Append('"');
                        }
                        // The surrounding ifs wrap escaped strings in quotes. Any other value, in
                        // practice the decimal from GenerateRowData, is written with the invariant
                        // culture, so 1250.5 never turns into 1250,5 under a comma-decimal locale.
                        sb.Append(cell.value is string
                            ? EscapeJson((string)cell.value)
                            : System.Convert.ToString(cell.value, CultureInfo.InvariantCulture));
                        if (cell.value is string)
                        {
                            sb.Append('"');
                        }
                        sb.Append(',');
                    }

                    // Drops the comma left after the last cell, so a row whose cells were all
                    // filtered out comes out as {}.
                    if (row.Cells.Count > 0)
                    {
                        sb.Remove(sb.Length - 1, 1);
                    }
                    // The newline puts each row object on its own line of the output.
                    sb.Append("}\n");

                    // The text is written raw, so the serializer still places the commas between
                    // rows of the surrounding array but does not re-escape it.
                    writer.WriteRawValue(sb.ToString());
                }
            }

            /// <summary>
            /// Uses Newtonsoft's string literal escaping and cuts off the enclosing quotes it adds.
            /// For example, a tab inside the text comes back as the two characters \t.
            /// </summary>
            private static string EscapeJson(string text)
            {
                var quoted = JsonConvert.ToString(text);
                return quoted.Substring(1, quoted.Length - 2);
            }


            /// <summary>
            /// Gets a value indicating whether this <see cref="T:Newtonsoft.Json.JsonConverter"/> can read JSON.
            /// </summary>
            /// <value><c>true</c> if this <see cref="T:Newtonsoft.Json.JsonConverter"/> can read JSON; otherwise, <c>false</c>.</value>
            public override bool CanRead
            {
                // This converter only serializes, and ReadJson throws.
                get { return false; }
            }

            /// <summary>
            /// Reads the JSON representation of the object.
            /// </summary>
            /// <param name="reader">The <see cref="T:Newtonsoft.Json.JsonReader"/> to read from.</param>
            /// <param name="objectType">Type of the object.</param>
            /// <param name="existingValue">The existing value of object being read.</param>
            /// <param name="serializer">The calling serializer.</param>
            /// <returns>The object value.</returns>
            public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
            {
                throw new System.NotSupportedException();
            }

            #endregion
        }

        /// <summary>
        /// The defaults drop subtotals and hidden/whitespace columns; ToJson overrides only the
        /// subtotal flag.
        /// </summary>
        private static List<Row> GenerateRowData(OlapQueryResult results, bool supressSubtotals = true, bool suppressHiddenColumns = true)
        {
            var documentRows = new List<Row>();
            // Each cell looks up its column name by header tuple. If a tuple is repeated among the
            // headers, the last name computed for it wins.
            var cellNames = new Dictionary<OlapTuple, string>();

            foreach (var dataCellView in results.ColumnHeaders)
            {
                var column = string.Empty;
                // A user caption takes precedence over the generated name. Quotes are removed
                // because the name is written inside a hand-built JSON key.
                if (dataCellView.HasUserDefinedCaption)
                {
                    column = dataCellView.Caption.Replace("\"", "");
                }
                else
                {
                    column = GenerateCellName(dataCellView.Tuple).Replace("\"", "");
                }

                cellNames[dataCellView.Tuple] = column;
            }
            foreach (var row in results.ResultsView)
            {
                var documentRow = new Row();
                // RowVisible is true only when every cell in the row is visible.
                if (row.RowVisible == true)
                {
                    // A row with a RowRollupMember in any cell's tuple is a subtotal row and is
                    // skipped entirely when subtotals are suppressed.
                    if (supressSubtotals && row.Any(c => c.Tuple.Elements.OfType<RowRollupMember>().Any()))
                    {
                        continue;
                    }

                    // Rows holding a hierarchy label cell are left out, and a cell without
                    // HierarchyData counts as not a label.
                    if (!row.Any(c => c.HierarchyData?.IsHierarchyLabel ?? false))
                    {
                        // The row is added before its cells are filtered, so a row that loses all
                        // its cells still appears as an empty object.
                        documentRows.Add(documentRow);
                        foreach (var cell in row)
                        {
                            // Column subtotals are found per cell by a ColumnRollupMember in its
                            // tuple.
                            if (!supressSubtotals || !cell.Tuple.Elements.OfType<ColumnRollupMember>().Any())
                            { 
                                if(!suppressHiddenColumns || !cell.IsHiddenColumn)
                                {
                                    if (!suppressHiddenColumns || !cell.IsWhitespaceColumn)
                                    {
                                        // The dictionary throws KeyNotFoundException if a cell's
                                        // header tuple is not among the column headers.
                                        var column = cellNames[cell.HeaderTuple];
                                        var localCellData = new Cell();
                                        documentRow.Cells.Add(localCellData);
                                        localCellData.column = column;

                                        // Value cells become decimals, with an empty value written
                                        // as 0. Every other cell type becomes its text with quotes
                                        // stripped.
                                        if (cell.CellType == CellType.Value)
                                        {
                                            localCellData.value = cell.VariantValue.HasValue
                                                ? cell.VariantValue.GetValueAsDecimal()
                                                : 0;
                                        }
                                        else
                                        {
                                            localCellData.value = cell.VariantValue.ToString().Replace("\"", "");
                                        }
                                    }
                                }
                            }
                            
                        }
                    }
                }
            }

            return documentRows;
        }
        
        /// <summary>
        /// Joins each member as Dimension.Caption with spaces removed, separated by '-'. For
        /// example, captions North and 2020 in dimensions Sales Region and Time give
        /// SalesRegion.North-Time.2020. A tuple containing a Dimension uses its ToString instead,
        /// and a blank result becomes WhitespaceColumn.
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
                    // Removes the '-' appended after the last member.
                    result = result.Remove(result.Length - 1);
                }
            }
            else
            {
                result = tuple.ToString();
            }

            if (string.IsNullOrWhiteSpace(result))
            {
                result = "WhitespaceColumn";
            }

            return result;
        }
    }
}
