/*
 * Header cell view that adds horizontal and vertical alignment taken from the cell's combined
 * format style.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Formatting.Alignment;
using QuasaRia.Core.Olap.Reports.Results;

namespace QuasaRia.Core.Reports.Olap.Results
{
    public class HeaderCellView : BaseCellView
    {
        #region Properties - Public

        public HorizontalAlignment HorizontalAlignment
        {
            // Reads without null checks, so the cell needs effective formats with a combined style
            // (HasCombinedFormatStyle true) before either alignment is read.
            get { return CellFormats.CombinedFormatStyle.HorizontalAlignment; }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return CellFormats.CombinedFormatStyle.VerticalAlignment; }
        }

        #endregion


        /// <exception cref="Contract.ContractException">Thrown when any arguments are null</exception>
        public HeaderCellView(ColumnHeader columnHeader, DataCell cell)
             : base(columnHeader, cell)
        { }
    }
}
