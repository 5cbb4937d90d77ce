/*
 * Describes the rectangle of worksheet cells a report covers. Location.X is the column and
 * Location.Y is the row of the top-left cell, and Extent gives the width in columns and the height
 * in rows. The class tests whether a cell falls inside that rectangle and converts worksheet cells
 * to offsets within the report.
 */
using System;
using System.Drawing;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;

namespace QuasaRia.Excel.AddIn.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ExcelReportLocation
    {
        [JsonProperty] public Point TopLeftCell { get; set; }
        [JsonProperty] public Size Extent { get; set; }

        public Point BottomRightCell => new Point(TopLeftCell.X + Extent.Height - 1, TopLeftCell.Y + Extent.Width - 1);

        public ExcelReportLocation()
        {
            Extent = new Size(1, 1);
        }

        /// <summary>
        /// Uses half-open bounds. For example, TopLeftCell (3,5) with Extent width 2 and height 4
        /// covers rows 5 to 8 and columns 3 to 4, so row 9 is outside.
        /// </summary>
        public bool ContainsLocation(Range searchLocation)
        {
            return
                searchLocation.Row >= TopLeftCell.Y &&
                searchLocation.Row < TopLeftCell.Y + Extent.Height &&
                searchLocation.Column >= TopLeftCell.X &&
                searchLocation.Column < TopLeftCell.X + Extent.Width;
        }

        /// <summary>
        /// Returns a zero-based offset with X as the column. With TopLeftCell (3,5), worksheet cell
        /// row 7, column 4 maps to (1,2). It does not check that the cell lies inside the report.
        /// </summary>
        public Point ReportCellFromWorksheetCell(Range excelPoint)
        {
            return new Point(excelPoint.Column - TopLeftCell.X,
                excelPoint.Row - TopLeftCell.Y);
        }
    }
}
