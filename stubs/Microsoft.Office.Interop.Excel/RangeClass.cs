// Stand-in for the Range objects of Microsoft.Office.Interop.Excel: a block of cells of an in-memory worksheet.
using System;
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
    /// Everything set on it is kept in the sheet: values, formulas, number formats and the other
    /// formatting per cell, heights per row and widths per column; a range reads its top-left cell's.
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

        public Worksheet Worksheet => this.sheet;

        public Range Cells => new RangeClass(this.sheet, this.top, this.left, this.bottom, this.right);

        public Range Rows => new RangeClass(this.sheet, this.top, this.left, this.bottom, this.right, Kind.Rows);

        public Range Columns => new RangeClass(this.sheet, this.top, this.left, this.bottom, this.right, Kind.Columns);

        public Range EntireRow => new RangeClass(this.sheet, this.top, 1, this.bottom, WorksheetClass.MaxColumns, Kind.Rows);

        public Range EntireColumn => new RangeClass(this.sheet, 1, this.left, WorksheetClass.MaxRows, this.right, Kind.Columns);

        public int Row => this.top;

        public int Column => this.left;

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

        public object WrapText { get => this.GetFormat(nameof(this.WrapText), false); set => this.SetFormat(nameof(this.WrapText), value); }

        public object MergeCells { get => this.GetFormat(nameof(this.MergeCells), false); set => this.SetFormat(nameof(this.MergeCells), value); }

        public object Locked { get => this.GetFormat(nameof(this.Locked), true); set => this.SetFormat(nameof(this.Locked), value); }

        /// <summary>
        /// Gets or sets the height of the rows in points (15 until set).
        /// </summary>
        public object RowHeight { get => this.LineValue(this.top, nameof(this.RowHeight), 15d); set => this.SetRows(nameof(this.RowHeight), Convert.ToDouble(value)); }

        /// <summary>
        /// Gets or sets the width of the columns in characters of the default font (8.43 until set).
        /// </summary>
        public object ColumnWidth
        {
            get => this.LineValue(this.left, nameof(this.ColumnWidth), 8.43d);
            set
            {
                for (int column = this.left; column <= this.right; column++)
                {
                    this.sheet.LineFormats[(nameof(this.ColumnWidth), column)] = Convert.ToDouble(value);
                }
            }
        }

        /// <summary>
        /// Gets the height of the rows in points.
        /// </summary>
        public object Height => Enumerable.Range(this.top, this.bottom - this.top + 1).Sum(row => (double)this.LineValue(row, nameof(this.RowHeight), 15d));

        public object OutlineLevel { get => this.LineValue(this.top, nameof(this.OutlineLevel), 1); set => this.SetRows(nameof(this.OutlineLevel), value); }

        public bool ShowDetail { get => (bool)this.LineValue(this.top, nameof(this.ShowDetail), true); set => this.SetRows(nameof(this.ShowDetail), value); }

        public object HorizontalAlignment { get => this.GetFormat(nameof(this.HorizontalAlignment), null); set => this.SetFormat(nameof(this.HorizontalAlignment), value); }

        public object VerticalAlignment { get => this.GetFormat(nameof(this.VerticalAlignment), null); set => this.SetFormat(nameof(this.VerticalAlignment), value); }

        public Font Font => new FontClass(this);

        public Interior Interior => new InteriorClass(this);

        public Borders Borders => new BordersClass(this);

        public FormatConditions FormatConditions => new FormatConditionsClass(this);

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

        /// <summary>
        /// Clears the cells' contents and formats (row heights, column widths and outline stay).
        /// </summary>
        public object Clear()
        {
            foreach (var position in this.sheet.CellData.Keys.Where(this.Contains).ToList())
            {
                this.sheet.CellData.Remove(position);
            }
            this.SetFormat(null, null);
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
            for (int row = this.top; row <= this.bottom; row++)
            {
                this.sheet.LineFormats.Remove((nameof(this.OutlineLevel), row));
                this.sheet.LineFormats.Remove((nameof(this.ShowDetail), row));
            }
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

        /// <summary>
        /// Returns the values set under the name on blocks of cells holding the top-left cell since
        /// it was last cleared, oldest first.
        /// </summary>
        internal IEnumerable<object> FormatsSet(string name)
        {
            var set = this.sheet.Formats.Where(f => f.Block.Contains((this.top, this.left)) && (f.Name == name || f.Name == null)).ToList();
            return set.Skip(set.FindLastIndex(f => f.Name == null) + 1).Select(f => f.Value);
        }

        internal object GetFormat(string name, object unset) => this.FormatsSet(name).DefaultIfEmpty(unset).Last();

        /// <summary>
        /// Sets a format value on the range's cells; no name clears all their formats.
        /// </summary>
        internal void SetFormat(string name, object value)
        {
            this.sheet.Formats.Add(new WorksheetClass.Format(this, name, value));
        }

        /// <summary>
        /// Returns the cells that hold an edge of the range's borders: its outer row or column, or
        /// the whole range for the inside edges.
        /// </summary>
        internal RangeClass Edge(XlBordersIndex index)
        {
            switch (index)
            {
                case XlBordersIndex.xlEdgeTop:
                    return new RangeClass(this.sheet, this.top, this.left, this.top, this.right);
                case XlBordersIndex.xlEdgeBottom:
                    return new RangeClass(this.sheet, this.bottom, this.left, this.bottom, this.right);
                case XlBordersIndex.xlEdgeLeft:
                    return new RangeClass(this.sheet, this.top, this.left, this.bottom, this.left);
                case XlBordersIndex.xlEdgeRight:
                    return new RangeClass(this.sheet, this.top, this.right, this.bottom, this.right);
                default:
                    return this;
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

        private static int ColumnNumber(string letters) => letters.ToUpperInvariant().Aggregate(0, (n, c) => n * 26 + c - 'A' + 1);

        private RangeClass CellRange(int row, int column) => new RangeClass(this.sheet, row, column, row, column);

        private object LineValue(int index, string name, object unset) =>
            this.sheet.LineFormats.TryGetValue((name, index), out object value) ? value : unset;

        private void SetRows(string name, object value)
        {
            for (int row = this.top; row <= this.bottom; row++)
            {
                this.sheet.LineFormats[(name, row)] = value;
            }
        }

        internal bool Contains((int Row, int Column) position) =>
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
