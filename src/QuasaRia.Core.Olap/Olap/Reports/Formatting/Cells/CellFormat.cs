/*
 * Narrows the base Format to cell-level conditional formats: subclasses compute their style from a
 * single DataCell, and the row-based overload is closed off by throwing.
 */
using System;
using Newtonsoft.Json;
using QuasaRia.Core.Olap.Reports.Results.Grid;
using QuasaRia.Core.Reports.Olap.Results;

namespace QuasaRia.Core.Olap.Reports.Formatting.Cells
{
    /// <summary>
    /// Base format class for conditional cell formats.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public abstract class CellFormat : Format
    {
        public override FormatStyle GetFormatStyle(ResultsRow row)
        {
            throw new NotImplementedException("Call GetFormatStyle with a DataCell.");
        }

        public abstract FormatStyle GetFormatStyle(DataCell cell);
    }
}
