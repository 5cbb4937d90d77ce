using System.Linq;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Reports.Olap.Results;

namespace QuasaRia.SharedClientServices.DrillThrough
{
    public static class DrillThroughTupleObtainer
    {
        /// <summary>
        /// In cases where the user selected a Value cell that has no tuple associated with it, attempt to obtain
        /// the tuple from the selected cell's row, otherwise assume it is on the column axis and return an aggregated flat
        /// array of elements.
        /// </summary>
        public static OlapTuple GetDrillThroughTuple(BaseCellView selectedCell)
        {
            var tuple = selectedCell.Tuple;

            if (selectedCell.CellType == CellType.Value)
            {
                var row = (selectedCell as DataCellView)?.RowView;
                if (row != null)
                {
                    OlapTuple firstRow = row.FirstValueColumnTuple();
                    if (firstRow != null)
                    {
                        tuple = firstRow;
                    }
                    else
                    {
                        tuple = new OlapTuple(row.SelectMany(cell => cell.Tuple.Elements));
                    }
                }
            }

            return tuple;
        }
    }
}
