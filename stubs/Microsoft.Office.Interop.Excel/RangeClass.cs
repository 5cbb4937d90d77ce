// Stand-in for the Range objects of Microsoft.Office.Interop.Excel: a block of cells of an in-memory worksheet.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A block of cells of a <see cref="WorksheetClass"/> from (top, left) to (bottom, right), 1-based.
    /// Values, formulas and number formats are kept in the sheet's cells; the other formatting
    /// properties are plain values of this object.
    /// </summary>
    public class RangeClass : Range
    {
        private static readonly Regex AddressPattern = new Regex(@"^\$?([A-Z]*)\$?(\d*)(?::\$?([A-Z]*)\$?(\d*))?$", RegexOptions.IgnoreCase);

        private readonly WorksheetClass sheet;
        private readonly int top;
        private readonly int left;
        private readonly int bottom;
        private readonly int right;
        private readonly Kind kind;

        internal RangeClass(WorksheetClass sheet, int top, int left, int bottom, int right, Kind kind = Kind.Cells)
        {
            this.sheet = sheet;
            this.top = top;
            this.left = left;
            this.bottom = bottom;
            this.right = right;
            this.kind = kind;
        }

        /// <summary>
        /// What a single index picks: a cell (counted across the rows), a row or a column.
        /// </summary>
        internal enum Kind
        {
            Cells,
            Rows,
            Columns
        }

        public Application Application => this.sheet.Application;

        public Worksheet Worksheet => this.sheet;

        public Range Cells => new RangeClass(this.sheet, this.top, this.left, this.bottom, this.right);

        public Range Rows => new RangeClass(this.sheet, this.top, this.left, this.bottom, this.right, Kind.Rows);

        public Range Columns => new RangeClass(this.sheet, this.top, this.left, this.bottom, this.right, Kind.Columns);

        public Range EntireRow => new RangeClass(this.sheet, this.top, 1, this.bottom, WorksheetClass.MaxColumns, Kind.Rows);

        public Range EntireColumn => new RangeClass(this.sheet, 1, this.left, WorksheetClass.MaxRows, this.right, Kind.Columns);

        public int Row => this.top;

        public int Column => this.left;

        public int Count => checked((this.bottom - this.top + 1) * (this.right - this.left + 1));

        public string Address => this.top == this.bottom && this.left == this.right
            ? CellAddress(this.top, this.left)
            : CellAddress(this.top, this.left) + ":" + CellAddress(this.bottom, this.right);

        public object Value
        {
            get => this.Read(c => c?.Value);
            set => this.Write(value, (c, v) => { c.Formula = null; c.Value = v; });
        }

        public object Value2
        {
            get => this.Read(c => c?.Value is DateTime date ? date.ToOADate() : c?.Value);
            set => this.Value = value;
        }

        /// <summary>
        /// Gets a cell's formula, or its value as text; setting text starting with "=" keeps it as
        /// the formula (not calculated), other text is stored as a number where it reads as one.
        /// </summary>
        public object Formula
        {
            get => this.Read(c => c?.Formula ?? Convert.ToString(c?.Value, CultureInfo.InvariantCulture) ?? string.Empty);
            set => this.Write(value, (c, v) =>
            {
                string text = v as string;
                bool isFormula = text != null && text.StartsWith("=");
                c.Formula = isFormula ? text : null;
                c.Value = isFormula ? null
                    : double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? number : v;
            });
        }

        public object Text => Convert.ToString(this.CellAt(this.top, this.left)?.Value, CultureInfo.InvariantCulture) ?? string.Empty;

        public object NumberFormat
        {
            get => this.CellAt(this.top, this.left)?.NumberFormat ?? "General";
            set => this.Write(value, (c, v) => c.NumberFormat = v);
        }

        public object WrapText { get; set; } = false;

        public object MergeCells { get; set; } = false;

        public object Locked { get; set; } = true;

        public object RowHeight { get; set; } = 15d;

        public object ColumnWidth { get; set; } = 8.43d;

        public object Width => (this.right - this.left + 1) * 48d;

        public object Height => (this.bottom - this.top + 1) * 15d;

        public object OutlineLevel { get; set; } = 1;

        public bool ShowDetail { get; set; } = true;

        public object HorizontalAlignment { get; set; }

        public object VerticalAlignment { get; set; }

        public Font Font { get; } = new FontClass();

        public Interior Interior { get; } = new InteriorClass();

        public Borders Borders { get; } = new BordersClass();

        public FormatConditions FormatConditions { get; } = new FormatConditionsClass();

        /// <summary>
        /// Returns a cell relative to the top-left cell, the n-th cell, row or column (by what this
        /// range lists), the rows or cells of an address, or the block spanning two ranges.
        /// </summary>
        public Range this[object RowIndex, object ColumnIndex = null]
        {
            get
            {
                ColumnIndex = ColumnIndex is Missing ? null : ColumnIndex;
                if (RowIndex is RangeClass first)
                {
                    var second = (RangeClass)(ColumnIndex ?? first);
                    return new RangeClass(this.sheet, Math.Min(first.top, second.top), Math.Min(first.left, second.left), Math.Max(first.bottom, second.bottom), Math.Max(first.right, second.right));
                }
                if (RowIndex is string address)
                {
                    return this.Parse(address);
                }
                int index = Convert.ToInt32(RowIndex);
                if (ColumnIndex != null)
                {
                    return this.CellRange(this.top + index - 1, this.left + Convert.ToInt32(ColumnIndex) - 1);
                }
                switch (this.kind)
                {
                    case Kind.Rows:
                        return new RangeClass(this.sheet, this.top + index - 1, this.left, this.top + index - 1, this.right);
                    case Kind.Columns:
                        return new RangeClass(this.sheet, this.top, this.left + index - 1, this.bottom, this.left + index - 1);
                    default:
                        int width = this.right - this.left + 1;
                        return this.CellRange(this.top + (index - 1) / width, this.left + (index - 1) % width);
                }
            }
        }

        public object Clear()
        {
            foreach (var position in this.sheet.CellData.Keys.Where(this.Contains).ToList())
            {
                this.sheet.CellData.Remove(position);
            }
            return true;
        }

        public object AutoFit() => true;

        public void UnMerge()
        {
            this.MergeCells = false;
        }

        public object Group(object Start = null, object End = null, object By = null, object Periods = null) => true;

        public object ClearOutline()
        {
            this.OutlineLevel = 1;
            return true;
        }

        /// <summary>
        /// Moves the sheet's active cell to the top-left cell and raises SheetSelectionChange; as in
        /// Excel, a range of a sheet that is not active can't be selected.
        /// </summary>
        public object Select()
        {
            if (this.sheet.Application.ActiveSheet != this.sheet)
            {
                throw new COMException("Select method of Range class failed");
            }
            this.sheet.ActiveCell = this.CellRange(this.top, this.left);
            ((ApplicationClass)this.sheet.Application).OnSheetSelectionChange(this.sheet, this);
            return true;
        }

        public object Activate() => this.Select();

        public IEnumerator GetEnumerator()
        {
            for (int row = this.top; row <= this.bottom; row++)
            {
                for (int column = this.left; column <= this.right; column++)
                {
                    yield return this.CellRange(row, column);
                }
            }
        }

        /// <summary>
        /// Returns the range of an A1-style address such as "B2", "$A$1:$C$3" or "4:9" on the sheet.
        /// </summary>
        internal RangeClass Parse(string address)
        {
            Match match = AddressPattern.Match(address.Trim());
            if (!match.Success)
            {
                throw new System.Runtime.InteropServices.COMException("Invalid range address: " + address);
            }
            string lastColumn = match.Groups[3].Success ? match.Groups[3].Value : match.Groups[1].Value;
            string lastRow = match.Groups[4].Success ? match.Groups[4].Value : match.Groups[2].Value;
            return new RangeClass(
                this.sheet,
                match.Groups[2].Value.Length == 0 ? 1 : int.Parse(match.Groups[2].Value),
                match.Groups[1].Value.Length == 0 ? 1 : ColumnNumber(match.Groups[1].Value),
                lastRow.Length == 0 ? WorksheetClass.MaxRows : int.Parse(lastRow),
                lastColumn.Length == 0 ? WorksheetClass.MaxColumns : ColumnNumber(lastColumn));
        }

        private static string CellAddress(int row, int column)
        {
            string letters = string.Empty;
            for (; column > 0; column = (column - 1) / 26)
            {
                letters = (char)('A' + (column - 1) % 26) + letters;
            }
            return "$" + letters + "$" + row;
        }

        private static int ColumnNumber(string letters) => letters.ToUpperInvariant().Aggregate(0, (n, c) => n * 26 + c - 'A' + 1);

        private RangeClass CellRange(int row, int column) => new RangeClass(this.sheet, row, column, row, column);

        private bool Contains((int Row, int Column) position) =>
            position.Row >= this.top && position.Row <= this.bottom && position.Column >= this.left && position.Column <= this.right;

        private WorksheetClass.Cell CellAt(int row, int column)
        {
            this.sheet.CellData.TryGetValue((row, column), out WorksheetClass.Cell cell);
            return cell;
        }

        /// <summary>
        /// Reads one cell's value, or for more cells a two-dimensional array from 1 as Excel gives.
        /// </summary>
        private object Read(Func<WorksheetClass.Cell, object> read)
        {
            if (this.top == this.bottom && this.left == this.right)
            {
                return read(this.CellAt(this.top, this.left));
            }
            var values = Array.CreateInstance(typeof(object), new[] { this.bottom - this.top + 1, this.right - this.left + 1 }, new[] { 1, 1 });
            for (int row = this.top; row <= this.bottom; row++)
            {
                for (int column = this.left; column <= this.right; column++)
                {
                    values.SetValue(read(this.CellAt(row, column)), row - this.top + 1, column - this.left + 1);
                }
            }
            return values;
        }

        /// <summary>
        /// Writes a two-dimensional array into the cells it covers (from its first element), or one
        /// value into every cell.
        /// </summary>
        private void Write(object value, Action<WorksheetClass.Cell, object> write)
        {
            var values = value as Array;
            bool isArray = values != null && values.Rank == 2;
            int rows = isArray ? Math.Min(values.GetLength(0), this.bottom - this.top + 1) : this.bottom - this.top + 1;
            int columns = isArray ? Math.Min(values.GetLength(1), this.right - this.left + 1) : this.right - this.left + 1;
            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    var position = (this.top + row, this.left + column);
                    if (!this.sheet.CellData.TryGetValue(position, out WorksheetClass.Cell cell))
                    {
                        this.sheet.CellData[position] = cell = new WorksheetClass.Cell();
                    }
                    write(cell, isArray ? values.GetValue(values.GetLowerBound(0) + row, values.GetLowerBound(1) + column) : value);
                }
            }
        }
    }
}
