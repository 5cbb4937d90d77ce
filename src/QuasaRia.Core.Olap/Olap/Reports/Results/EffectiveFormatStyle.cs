/*
 * Works out the effective formatting of one report cell from up to three source styles (column,
 * row and cell) plus the cell's position at the grid edges. The constructor stores the inputs and
 * immediately builds the combined style. When no cell style exists, the border of that combined
 * style is rebuilt side by side from the row and column borders according to the position flags.
 * ApplyDefaultLabelBorder later changes the combined style in place, filling sides still left as
 * Inherit. Equality and hashing use the source styles, flags and width, never the combined style.
 */
namespace QuasaRia.Core.Olap.Reports.Results
{
    using Newtonsoft.Json;
    using QuasaRia.Core.Olap.Reports.Formatting;
    using QuasaRia.Core.Olap.Reports.Formatting.Borders;
    using Utilities;

    /// <summary>
    /// With opt-in serialization only the members marked JsonProperty are written: the combined
    /// style, the four position flags and the width. The three source styles are not written, so an
    /// instance read back through the parameterless constructor has null source styles and
    /// HasFormat false, while its combined style is restored.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class EffectiveFormatStyle
    {
        /// <summary>
        /// Set only by the constructor. CombineFormatStyles starts from a clone of one of these
        /// styles rather than from the style itself.
        /// </summary>
        private readonly FormatStyle columnFormatStyle;
        private readonly FormatStyle rowFormatStyle;
        private readonly FormatStyle cellFormatStyle;
        
        /// <summary>
        /// Null when all three source styles are null. ApplyDefaultLabelBorder changes its border
        /// in place after construction.
        /// </summary>
        [JsonProperty]
        private FormatStyle combinedFormatStyle;

        /// <summary>
        /// The position flags decide which outer or inside border applies to each side when borders
        /// are combined.
        /// </summary>
        [JsonProperty] 
        private readonly bool isFirstRow;

        [JsonProperty]
        private readonly bool isLastRow;

        [JsonProperty]
        private readonly bool isFirstColumn;

        [JsonProperty]
        private readonly bool isLastColumn;

        [JsonProperty]
        private int columnWidth;

        public bool HasColumnFormatStyle
        {
            get { return this.columnFormatStyle != null; }
        }

        public FormatStyle ColumnFormatStyle
        {
            get { return this.columnFormatStyle; }
        }

        public bool HasRowFormatStyle
        {
            get { return this.rowFormatStyle != null; }
        }

        public FormatStyle RowFormatStyle
        {
            get { return this.rowFormatStyle; }
        }

        public bool HasCellFormatStyle
        {
            get { return this.cellFormatStyle != null; }
        }

        public FormatStyle CellFormatStyle
        {
            get { return this.cellFormatStyle; }
        }

        /// <summary>
        /// Takes no part in combining styles, but Equals and GetHashCode include it. Changing it on
        /// an instance held in a hash-based collection therefore changes that instance's hash.
        /// </summary>
        public int ColumnWidth
        {
            get
            {
                return this.columnWidth;
            }

            set
            {
                this.columnWidth = value;
            }
        }

        /// <summary>
        /// Falls back to a new Border when there is no column style or the column style has no
        /// border, so the row-based border code can read column sides without null checks.
        /// </summary>
        private Border ColumnBorder
        {
            get { return this.columnFormatStyle?.Border ?? new Border(); }
        }

        public FormatStyle CombinedFormatStyle
        {
            get { return this.combinedFormatStyle; }
        }

        /// <summary>
        /// Checks only the source styles, not CombinedFormatStyle.
        /// </summary>
        public bool HasFormat
        {
            get { return this.HasColumnFormatStyle || this.HasRowFormatStyle || this.HasCellFormatStyle; }
        }

        public EffectiveFormatStyle(FormatStyle columnFormatStyle, FormatStyle rowFormatStyle, FormatStyle cellFormatStyle, bool isFirstRow, bool isLastRow, bool isFirstColumn, bool isLastColumn)
        {
            this.columnFormatStyle = columnFormatStyle;
            this.rowFormatStyle = rowFormatStyle;
            this.cellFormatStyle = cellFormatStyle;
            this.isFirstRow = isFirstRow;
            this.isLastRow = isLastRow;
            this.isFirstColumn = isFirstColumn;
            this.isLastColumn = isLastColumn;

            // Computed once from the fields assigned above, so those assignments must come first.
            this.combinedFormatStyle = this.CombineFormatStyles();
        }

        /// <summary>
        /// Leaves all fields at their defaults: null styles and combined style, false flags and
        /// zero width.
        /// </summary>
        public EffectiveFormatStyle()
        {
        }

        /// <summary>
        /// Fills in only the borders that are still Inherit, and only from default borders
        /// that are set. Outer edges take the matching outer border, and cells not on the last row or
        /// column take the inside border on their bottom or right side. Assumes a combined style exists.
        /// </summary>
        public void ApplyDefaultLabelBorder(Border defaultBorder, bool isFirstRow, bool isLastRow, bool isFirstColumn, bool isLastColumn)
        {
            // Apply the row borders
            if (isFirstRow && this.combinedFormatStyle.Border.TopBorder.LineStyle == BorderLineStyle.Inherit
                && defaultBorder.TopBorder.LineStyle != BorderLineStyle.Inherit)
            {
                // The position arguments decide the edges here, not the stored flags of the same
                // names.
                this.combinedFormatStyle.Border.TopBorder.Merge(defaultBorder.TopBorder);
            }

            if (isLastRow && this.combinedFormatStyle.Border.BottomBorder.LineStyle == BorderLineStyle.Inherit
                && defaultBorder.BottomBorder.LineStyle != BorderLineStyle.Inherit)
            {
                this.combinedFormatStyle.Border.BottomBorder.Merge(defaultBorder.BottomBorder);
            }

            // For cells above the last row, the bottom takes the inside horizontal border. This
            // check and the last-row check above exclude each other, so only one source can fill
            // the bottom. Tops of rows after the first are left alone. Example: a middle-row cell
            // in the last column with Inherit bottom and right sides gets the inside horizontal
            // border below and the outer right border on the right, while its top and left stay
            // unchanged.
            if (!isLastRow
                && defaultBorder.InsideHorizontalBorder.LineStyle != BorderLineStyle.Inherit
                && this.combinedFormatStyle.Border.BottomBorder.LineStyle == BorderLineStyle.Inherit)
            {
                this.combinedFormatStyle.Border.BottomBorder.Merge(defaultBorder.InsideHorizontalBorder);
            }


            // Apply the column borders
            if (isFirstColumn && this.combinedFormatStyle.Border.LeftBorder.LineStyle == BorderLineStyle.Inherit
                && defaultBorder.LeftBorder.LineStyle != BorderLineStyle.Inherit)
            {
                this.combinedFormatStyle.Border.LeftBorder.Merge(defaultBorder.LeftBorder);
            }

            if (isLastColumn && this.combinedFormatStyle.Border.RightBorder.LineStyle == BorderLineStyle.Inherit
                && defaultBorder.RightBorder.LineStyle != BorderLineStyle.Inherit)
            {
                this.combinedFormatStyle.Border.RightBorder.Merge(defaultBorder.RightBorder);
            }

            // Mirrors the row logic: columns before the last take the inside vertical border on
            // the right only. Left sides after the first column are never filled here.
            if (!isLastColumn && defaultBorder.InsideVerticalBorder.LineStyle != BorderLineStyle.Inherit
                && this.combinedFormatStyle.Border.RightBorder.LineStyle == BorderLineStyle.Inherit)
            {
                this.combinedFormatStyle.Border.RightBorder.Merge(defaultBorder.InsideVerticalBorder);
            }
        }

        /// <summary>
        /// Compares the flags and width first, then the three source styles. The combined style is
        /// not compared, so two instances built from equal inputs stay equal after
        /// ApplyDefaultLabelBorder changes one of them.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Check that obj is not null and is of the correct type
            if (this.GetType() != obj?.GetType())
            {
                return false;
            }

            // Cast object to EffectiveFormatStyle
            var other = (EffectiveFormatStyle)obj;

            // Check all the members.
            if (this.isFirstRow != other.isFirstRow
                || this.isLastRow != other.isLastRow
                || this.isFirstColumn != other.isFirstColumn
                || this.isLastColumn != other.isLastColumn
                || this.columnWidth != other.columnWidth)
            {
                return false;
            }
            
            // Each pair goes through the private overload below, which treats two nulls as equal
            // and a null paired with a non-null as unequal.
            return this.Equals(this.columnFormatStyle, other.columnFormatStyle)
                   && this.Equals(this.rowFormatStyle, other.rowFormatStyle)
                   && this.Equals(this.cellFormatStyle, other.cellFormatStyle);
        }

        // Check if two FormatStyles are equal
        private bool Equals(FormatStyle a, FormatStyle b)
        {
            // Check for references equal
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            // Check for nulls
            if (a == null && b == null)
            {
                return true;
            }

            // If either a or b are null
            if (a == null || b == null)
            {
                return false;
            }

            // Check the types
            if (a.GetType() != b.GetType())
            {
                // Different runtime types never match, whatever the style's own Equals would
                // return.
                return false;
            }

            // Compare the objects
            return a.Equals(b);
        }

        /// <summary>
        /// Hashes exactly the members compared in Equals, so equal instances get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCodeGenerator.Generate(
                new object[]
                {
                    this.columnFormatStyle,
                    this.rowFormatStyle,
                    this.cellFormatStyle,
                    this.isFirstRow,
                    this.isLastRow,
                    this.isFirstColumn,
                    this.isLastColumn,
                    this.columnWidth
                },
                1);
        }

        /// <summary>
        /// Picks the base style by priority: cell, then row, then column. With a cell style, the
        /// row and column styles are merged into its clone in that order, and the merged border is
        /// kept with no position-based border work. Otherwise the result's border is replaced by
        /// one built from the row and column borders for this cell's position.
        /// </summary>
        private FormatStyle CombineFormatStyles()
        {
            FormatStyle result = null;

            if (this.cellFormatStyle != null)
            {
                // When we have a cell format style it trumps whatever formatting we have from the row or column format styles.
                result = (FormatStyle)this.cellFormatStyle.Clone();
                if (this.rowFormatStyle != null)
                {
                    result = result.Merge(this.rowFormatStyle);
                }

                if (this.columnFormatStyle != null)
                {
                    result = result.Merge(this.columnFormatStyle);
                }
            }
            else
            {
                // Starts empty and is filled side by side below. It replaces whatever border came
                // from cloning and merging.
                var border = new Border();
                if (this.rowFormatStyle != null)
                {
                    result = (FormatStyle)this.rowFormatStyle.Clone();
                    if (this.columnFormatStyle != null)
                    {
                        result = result.Merge(this.columnFormatStyle);
                    }

                    // Without a column style, sides the row leaves as Inherit stay Inherit.
                    this.SetBorderFromRowFormat(border);
                }
                else if (this.columnFormatStyle != null)
                {
                    // With only a column style, its borders are picked by row position alone; the
                    // column position does not matter.
                    result = (FormatStyle)this.columnFormatStyle.Clone();
                    this.SetBorderFromColumnFormat(border);
                }

                // The result stays null when neither a row nor a column style exists.
                if (result != null)
                {
                    result.Border = border;
                }
            }

            return result;
        }

        /// <summary>
        /// The row border wins on each side that is set. Where the row leaves a side as
        /// Inherit, the column border fills it. Edge columns use the outer left or right
        /// border, and interior sides use the inside vertical border.
        /// </summary>
        private void SetBorderFromRowFormat(Border border)
        {
            // Top and bottom depend only on row position. Left and right depend on column position
            // below.
            this.SetTopBorderFromRowFormat(border);
            this.SetBottomBorderFromRowFormat(border);

            // A cell that is both first and last column takes this branch. Its right side then
            // comes from the inside vertical border or the column's right border, never the row's
            // outer right border.
            if (this.isFirstColumn)
            {
                if (this.rowFormatStyle.Border.LeftBorder.LineStyle == BorderLineStyle.Inherit)
                {
                    border.LeftBorder.Merge(this.ColumnBorder.LeftBorder);
                }
                else
                {
                    border.LeftBorder.Merge(this.rowFormatStyle.Border.LeftBorder);
                }

                if (this.rowFormatStyle.Border.InsideVerticalBorder.LineStyle == BorderLineStyle.Inherit)
                {
                    border.RightBorder.Merge(this.ColumnBorder.RightBorder);
                }
                else
                {
                    border.RightBorder.Merge(this.rowFormatStyle.Border.InsideVerticalBorder);
                }
            }
            else if (this.isLastColumn)
            {
                if (this.rowFormatStyle.Border.RightBorder.LineStyle == BorderLineStyle.Inherit)
                {
                    border.RightBorder.Merge(this.ColumnBorder.RightBorder);
                }
                else
                {
                    border.RightBorder.Merge(this.rowFormatStyle.Border.RightBorder);
                }

                if (this.rowFormatStyle.Border.InsideVerticalBorder.LineStyle == BorderLineStyle.Inherit)
                {
                    border.LeftBorder.Merge(this.ColumnBorder.LeftBorder);
                }
                else
                {
                    border.LeftBorder.Merge(this.rowFormatStyle.Border.InsideVerticalBorder);
                }
            }
            else
            {
                // Interior cell: a set inside vertical border on the row is used for both sides.
                // Otherwise both sides take the column's own left and right borders, not its
                // inside vertical border.
                if (this.rowFormatStyle.Border.InsideVerticalBorder.LineStyle == BorderLineStyle.Inherit)
                {
                    border.LeftBorder.Merge(this.ColumnBorder.LeftBorder);
                    border.RightBorder.Merge(this.ColumnBorder.RightBorder);
                }
                else
                {
                    border.LeftBorder.Merge(this.rowFormatStyle.Border.InsideVerticalBorder);
                    border.RightBorder.Merge(this.rowFormatStyle.Border.InsideVerticalBorder);
                }
            }
        }

        /// <summary>
        /// A set row bottom border applies on every row, not just the last. When the row leaves it
        /// as Inherit, the last row takes the column's bottom border and other rows take the
        /// column's inside horizontal border.
        /// </summary>
        private void SetBottomBorderFromRowFormat(Border border)
        {
            if (this.rowFormatStyle.Border.BottomBorder.LineStyle == BorderLineStyle.Inherit)
            {
                if (this.isLastRow)
                {
                    border.BottomBorder.Merge(this.ColumnBorder.BottomBorder);
                }
                else
                {
                    border.BottomBorder.Merge(this.ColumnBorder.InsideHorizontalBorder);
                }
            }
            else
            {
                border.BottomBorder.Merge(this.rowFormatStyle.Border.BottomBorder);
            }
        }

        /// <summary>
        /// The same rule applies to the top: a set row top border applies on every row. Otherwise
        /// the first row takes the column's top border and later rows take the column's inside
        /// horizontal border, so a boundary between two rows can get that border on both cells.
        /// </summary>
        private void SetTopBorderFromRowFormat(Border border)
        {
            if (this.rowFormatStyle.Border.TopBorder.LineStyle == BorderLineStyle.Inherit)
            {
                if (this.isFirstRow)
                {
                    border.TopBorder.Merge(this.ColumnBorder.TopBorder);
                }
                else
                {
                    border.TopBorder.Merge(this.ColumnBorder.InsideHorizontalBorder);
                }
            }
            else
            {
                border.TopBorder.Merge(this.rowFormatStyle.Border.TopBorder);
            }
        }

        /// <summary>
        /// Left and right always come from the column's outer borders, whatever the column
        /// position. The top is filled only on the first row, so later rows keep the empty border's
        /// top. Example: a middle row gets left, right and the inside horizontal border as its
        /// bottom, but no top.
        /// </summary>
        private void SetBorderFromColumnFormat(Border border)
        {
            border.LeftBorder.Merge(this.columnFormatStyle.Border.LeftBorder);
            border.RightBorder.Merge(this.columnFormatStyle.Border.RightBorder);
            if (this.isFirstRow)
            {
                border.TopBorder.Merge(this.columnFormatStyle.Border.TopBorder);
            }

            if (this.isLastRow)
            {
                border.BottomBorder.Merge(this.columnFormatStyle.Border.BottomBorder);
            }
            else
            {
                border.BottomBorder.Merge(this.columnFormatStyle.Border.InsideHorizontalBorder);
            }
        }
    }
}
