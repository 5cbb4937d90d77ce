/*
 * Wraps one report result cell for WPF binding and turns its combined format style into brushes,
 * font settings, alignments, thicknesses and visibilities. The constructor stores the cell and the
 * zero handling, records whether the cell's value has text, and then calls RefreshValues.
 * RefreshValues caches the combined format style and its font in fields that most formatting
 * getters read, and then raises change notifications for them. For a row that is not visible it
 * only sets a pending flag, and the work waits until RefreshExpandedState is called with the row
 * visible. Header cells and data cells share this view model, and members found only on
 * DataCellView fall back to defaults for other cells.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using QuasaRia.Core.Helpers.Formatting;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.Alignment;
using QuasaRia.Core.Olap.Reports.Formatting.Borders;
using QuasaRia.Core.Olap.Reports.Formatting.Fonts;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.UI.WPF.Helpers.Converters.Borders;
using QuasaRia.UI.WPF.ViewModels;
using FontStyle = System.Windows.FontStyle;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace QuasaRia.UI.WPF.Application.ViewModels.Reports.Results
{
    public class DataCellViewModel : QuasaRiaViewModel
    {
        /// <summary>
        /// The wrapped cell is set once in the constructor and is read by nearly every getter, so
        /// the view model always reflects that one cell.
        /// </summary>
        private readonly BaseCellView cell;
        /// <summary>
        /// Computed once in the constructor and never recomputed by RefreshValues, so the
        /// accounting underline thicknesses keep using the value state seen at construction.
        /// </summary>
        private readonly bool cellHasValue;
        /// <summary>
        /// Mirrors combinedFormatStyle != null; formatting getters test it before dereferencing the
        /// style, and when it is false they return their defaults.
        /// </summary>
        private bool hasCombinedFormatStyle;
        private FormatStyle combinedFormatStyle;
        /// <summary>
        /// The combined style's font, refreshed with the style; it can be null even when a style
        /// exists, so getters check both.
        /// </summary>
        private Font font;
        /// <summary>
        /// Set when a refresh was asked for while the row was hidden, and cleared once a full
        /// refresh has raised all notifications.
        /// </summary>
        private bool refreshEventsPending;
        /// <summary>
        /// Passed to CellFormatter whenever a value or benchmark value is formatted for display.
        /// </summary>
        private readonly ZeroHandling zeroHandling;

        public BaseCellView Cell => cell;

        public CellType CellType => cell.CellType;

        public OlapTuple Tuple => cell.Tuple;

        /// <summary>
        /// Data cells supply their own header tuple; any other cell type falls back to its ordinary
        /// tuple.
        /// </summary>
        public OlapTuple HeaderTuple
        {
            get
            {
                OlapTuple tuple = cell.Tuple;
                if(cell is DataCellView dataCell)
                    tuple = dataCell.HeaderTuple;

                return tuple;
            }
        }

        /// <summary>
        /// Header cells show their raw variant value as a string, while all other cells go through
        /// CellFormatter so that zero handling applies.
        /// </summary>
        public object Value
        {
            get
            {
                if (cell is HeaderCellView)
                    return cell.VariantValue.ToString();

                return CellFormatter.FormatCellValue(cell, zeroHandling);
            }
        }

        public bool IsExpanded
        {
            get
            {
                bool expanded = false;
                if (cell is DataCellView dataCell)
                    expanded = dataCell.IsExpanded;

                return expanded;
            }
        }

        /// <summary>
        /// Indents by 25 units per level on the left only; for example, Indentation 2 gives a left
        /// margin of 50. Non-data cells always get zero.
        /// </summary>
        public Thickness CellMargin
        {
            get
            {
                int indent = 0;
                if (cell is DataCellView dataCell)
                    indent = dataCell.Indentation;

                return new Thickness(( indent * 25 ), 0, 0, 0);
            }
        }

        /// <summary>
        /// FillColorArgb is parsed with the WPF ColorConverter and must be a color string it
        /// accepts, such as "#FF00FF00"; a blank value or no style leaves the background
        /// transparent.
        /// </summary>
        public SolidColorBrush BackgroundColor
        {
            get
            {
                SolidColorBrush brush = Brushes.Transparent;
                if (hasCombinedFormatStyle)
                {
                    string background = combinedFormatStyle.FillColorArgb;
                    if (!string.IsNullOrWhiteSpace(background))
                        brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(background));
                }

                return brush;
            }
        }

        /// <summary>
        /// Falls back to the system message font family when there is no font or when its face is
        /// null; font is null whenever there is no style, because RefreshValues derives it from the
        /// style.
        /// </summary>
        public string FontFace
        {
            get
            {
                return font?.FontFace ?? SystemFonts.MessageFontFamily.ToString();
            }
        }

        /// <summary>
        /// Defaults to 12 when there is no font or the font leaves its size unset.
        /// </summary>
        public int FontSize
        {
            get
            {
                int size = 12;
                if (font != null)
                    if (font.FontSize.HasValue)
                        size = font.FontSize.Value;

                return size;
            }
        }

        /// <summary>
        /// Bold and BoldItalic both give bold weight; every other font style stays normal.
        /// </summary>
        public FontWeight FontWeight
        {
            get
            {
                FontWeight weight = FontWeights.Normal;
                if (hasCombinedFormatStyle && font != null)
                {
                    Core.Olap.Reports.Formatting.Fonts.FontStyle fontStyle = font.FontStyle;
                    if (fontStyle == Core.Olap.Reports.Formatting.Fonts.FontStyle.Bold || fontStyle == Core.Olap.Reports.Formatting.Fonts.FontStyle.BoldItalic)
                        weight = FontWeights.Bold;
                }

                return weight;
            }
        }

        /// <summary>
        /// Italic and BoldItalic both give italic, so BoldItalic sets both this property and
        /// FontWeight.
        /// </summary>
        public FontStyle CellFontStyle
        {
            get
            {
                FontStyle style = FontStyles.Normal;
                if (hasCombinedFormatStyle && font != null)
                {
                    Core.Olap.Reports.Formatting.Fonts.FontStyle fontStyle = font.FontStyle;
                    if (fontStyle == Core.Olap.Reports.Formatting.Fonts.FontStyle.Italic || fontStyle == Core.Olap.Reports.Formatting.Fonts.FontStyle.BoldItalic)
                        style = FontStyles.Italic;
                }

                return style;
            }
        }

        /// <summary>
        /// Defaults to black, unlike the background, which defaults to transparent; a blank font
        /// color also keeps black.
        /// </summary>
        public SolidColorBrush FontColor
        {
            get
            {
                SolidColorBrush brush = Brushes.Black;
                if (hasCombinedFormatStyle)
                {
                    string color = font?.FontColorArgb;
                    if (!string.IsNullOrWhiteSpace(color))
                        brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(font.FontColorArgb));
                }

                return brush;
            }
        }

        /// <summary>
        /// Only a single underline is drawn as a text decoration. The accounting underline types
        /// are drawn through the underline thickness properties, and null means no decoration.
        /// </summary>
        public TextDecorationCollection TextDecorations
        {
            get
            {
                TextDecorationCollection decorations = null;
                if (hasCombinedFormatStyle && font != null)
                {
                    if (font.UnderlineType == UnderlineType.Single)
                    {
                        decorations = System.Windows.TextDecorations.Underline;
                    }
                }

                return decorations;
            }
        }

        /// <summary>
        /// Yields a one-unit bottom line for both accounting underline types, so double accounting
        /// shows this line plus the one from FontDoubleUnderlineThickness. Cells that had no value
        /// text at construction always get zero.
        /// </summary>
        public Thickness FontSingleUnderlineThickness
        {
            get
            {
                int thickness = 0;
                if (hasCombinedFormatStyle && cellHasValue && font != null)
                {
                    UnderlineType underlineType = font.UnderlineType;
                    if (underlineType == UnderlineType.SingleAccounting || underlineType == UnderlineType.DoubleAccounting)
                    {
                        thickness = 1;
                    }
                }

                return new Thickness(0, 0, 0, thickness);
            }
        }

        /// <summary>
        /// The second accounting line appears only for DoubleAccounting and, like the first, only
        /// on a cell that had a value.
        /// </summary>
        public Thickness FontDoubleUnderlineThickness
        {
            get
            {
                int thickness = 0;
                if (hasCombinedFormatStyle && cellHasValue && font != null && font.UnderlineType == UnderlineType.DoubleAccounting)
                    thickness = 1;

                return new Thickness(0, 0, 0, thickness);
            }
        }

        /// <summary>
        /// Delegates to the combined style's border flag and is false when no style is cached.
        /// </summary>
        public bool HasBorder
        {
            get
            {
                bool hasBoundingBorder = false;
                if (hasCombinedFormatStyle)
                    hasBoundingBorder = combinedFormatStyle.Border.HasBorder;

                return hasBoundingBorder;
            }
        }

        /// <summary>
        /// True for either accounting type regardless of cellHasValue, so it can be true while both
        /// underline thicknesses are zero for an empty cell.
        /// </summary>
        public bool HasAccountingUnderlines
        {
            get
            {
                bool has = false;
                if (hasCombinedFormatStyle && font != null)
                {
                    has = font.UnderlineType == UnderlineType.SingleAccounting ||
                          font.UnderlineType == UnderlineType.DoubleAccounting;
                }

                return has;
            }
        }

        /// <summary>
        /// Reads the benchmark directly and so does not depend on the cached style.
        /// </summary>
        public bool HasBenchmarkVariance => cell.Benchmark.HasVariance;

        public bool UseHyperlink
        {
            get
            {
                bool hyperlink = false;
                if (cell is DataCellView dataCell)
                    hyperlink = dataCell.UseHyperlink;

                return hyperlink;
            }
        }

        public bool ExpandCollapseEnabled
        {
            get
            {
                bool enabled = false;
                if (cell is DataCellView dataCell)
                    enabled = dataCell.ExpandCollapseEnabled;

                return enabled;
            }
        }

        /// <summary>
        /// Each side maps to one shared helper through its BorderIdentifier, so the four colors,
        /// thicknesses and underline visibilities follow the same rules per side.
        /// </summary>
        public SolidColorBrush LeftBorderColor => GetBorderColor(BorderIdentifier.Left);

        public SolidColorBrush RightBorderColor => GetBorderColor(BorderIdentifier.Right);

        public SolidColorBrush TopBorderColor => GetBorderColor(BorderIdentifier.Top);

        public SolidColorBrush BottomBorderColor => GetBorderColor(BorderIdentifier.Bottom);

        public int LeftBorderThickness => GetBorderThickness(BorderIdentifier.Left);

        public int RightBorderThickness => GetBorderThickness(BorderIdentifier.Right);

        public int TopBorderThickness => GetBorderThickness(BorderIdentifier.Top);

        public int BottomBorderThickness => GetBorderThickness(BorderIdentifier.Bottom);

        public Visibility LeftBorderSingleUnderlineVisibility => GetBorderSingleUnderlineVisibility(BorderIdentifier.Left);

        public Visibility RightBorderSingleUnderlineVisibility => GetBorderSingleUnderlineVisibility(BorderIdentifier.Right);

        public Visibility TopBorderSingleUnderlineVisibility => GetBorderSingleUnderlineVisibility(BorderIdentifier.Top);

        public Visibility BottomBorderSingleUnderlineVisibility => GetBorderSingleUnderlineVisibility(BorderIdentifier.Bottom);

        public Visibility LeftBorderDoubleUnderlineVisibility => GetBorderDoubleUnderlineVisibility(BorderIdentifier.Left);

        public Visibility RightBorderDoubleUnderlineVisibility => GetBorderDoubleUnderlineVisibility(BorderIdentifier.Right);

        public Visibility TopBorderDoubleUnderlineVisibility => GetBorderDoubleUnderlineVisibility(BorderIdentifier.Top);

        public Visibility BottomBorderDoubleUnderlineVisibility => GetBorderDoubleUnderlineVisibility(BorderIdentifier.Bottom);

        /// <summary>
        /// DisplayHyperlink and HideHyperlink are complements, so exactly one of the two is Visible
        /// for any cell.
        /// </summary>
        public Visibility DisplayHyperlink
        {
            get
            {
                if (!UseHyperlink)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        public Visibility HideHyperlink
        {
            get
            {
                if (!UseHyperlink)
                    return Visibility.Visible;

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Collapsed for non-data cells, because ExpandCollapseEnabled is false for them.
        /// </summary>
        public Visibility ShowExpandCollapseButton
        {
            get
            {
                if (!ExpandCollapseEnabled)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Visible only when the benchmark reports a variance; otherwise Collapsed.
        /// </summary>
        public Visibility ShowBenchmarkError
        {
            get
            {
                if (!cell.Benchmark.HasVariance)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Null when the cell has no benchmark. With a value variance it reports either the
        /// hierarchy text, when hierarchy data is present, or the labelled benchmark value
        /// formatted with zero handling. Without a value variance it shows the cell's own formatted
        /// value.
        /// </summary>
        public object BenchmarkValue
        {
            get
            {
                object benchmarkValue = null;
                if (cell.HasBenchmark)
                {
                    bool rollUpColumn = cell.Tuple.IsRollupColumnTuple();
                    bool rollupRow = cell.Tuple.IsRollupRowTuple();
                    object defaultValue = cell.VariantValue;
                    if (cell.HasBenchmark && cell.Benchmark.HasValueVariance)
                    {
                        if (cell.Benchmark.HierarchyData != null)
                            benchmarkValue = "Hierarchy data different.";
                        else
                            benchmarkValue = $"Benchmark value: {( CellFormatter.FormatVariantValue(cell, zeroHandling, cell.Benchmark.Value) )}";
                    }
                    else
                    {
                        benchmarkValue = CellFormatter.FormatVariantValue(cell, zeroHandling);
                    }
                }

                return benchmarkValue;
            }
        }

        /// <summary>
        /// TextAlignment and HorizontalAlignment read the same style setting; any value other than
        /// Center or Right, and the case with no style, yields Left.
        /// </summary>
        public TextAlignment TextAlignment
        {
            get
            {
                TextAlignment alignment = TextAlignment.Left;
                if (hasCombinedFormatStyle)
                {
                    switch (combinedFormatStyle.HorizontalAlignment)
                    {
                        case Core.Olap.Reports.Formatting.Alignment.HorizontalAlignment.Center:
                            alignment = TextAlignment.Center;
                            break;
                        case Core.Olap.Reports.Formatting.Alignment.HorizontalAlignment.Right:
                            alignment = TextAlignment.Right;
                            break;
                    }
                }

                return alignment;
            }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get
            {
                HorizontalAlignment alignment = HorizontalAlignment.Left;
                if (hasCombinedFormatStyle)
                {
                    switch (combinedFormatStyle.HorizontalAlignment)
                    {
                        case Core.Olap.Reports.Formatting.Alignment.HorizontalAlignment.Center:
                            alignment = HorizontalAlignment.Center;
                            break;
                        case Core.Olap.Reports.Formatting.Alignment.HorizontalAlignment.Right:
                            alignment = HorizontalAlignment.Right;
                            break;
                    }
                }

                return alignment;
            }
        }

        /// <summary>
        /// Defaults to Center, unlike the horizontal properties, which default to Left; only Top
        /// and Bottom change it.
        /// </summary>
        public VerticalAlignment VerticalAlignment
        {
            get
            {
                VerticalAlignment alignment = VerticalAlignment.Center;
                if (hasCombinedFormatStyle)
                {
                    switch (combinedFormatStyle.VerticalAlignment)
                    {
                        case Core.Olap.Reports.Formatting.Alignment.VerticalAlignment.Top:
                            alignment = VerticalAlignment.Top;
                            break;
                        case Core.Olap.Reports.Formatting.Alignment.VerticalAlignment.Bottom:
                            alignment = VerticalAlignment.Bottom;
                            break;
                    }
                }

                return alignment;
            }
        }

        /// <summary>
        /// True if any member of the cell's tuple is an ErrorMember; this is evaluated on each read
        /// and does not depend on the refresh state.
        /// </summary>
        public bool IsErrorValue => cell.Tuple.Any(m => m is ErrorMember);

        /// <summary>
        /// rowVisible decides whether the initial RefreshValues loads the style at once or only
        /// marks it pending.
        /// </summary>
        public DataCellViewModel(BaseCellView cell, bool rowVisible, ZeroHandling zeroHandling)
        {
            this.cell = cell;
            this.zeroHandling = zeroHandling;

            // Checked before the first refresh, because the accounting underline thickness getters
            // depend on it.
            cellHasValue = !string.IsNullOrEmpty(cell.VariantValue.GetValueAsString());

            RefreshValues(rowVisible);
        }
      
        /// <summary>
        /// IsExpanded is raised on every call, even for hidden rows. Style fields are reloaded and
        /// the long notification list is raised only when the row is visible, and a new formatting
        /// property must be added to this list or its binding keeps showing the old value.
        /// </summary>
        public void RefreshValues(bool rowVisible)
        {
            RaisePropertyChanged(() => IsExpanded);
            if (rowVisible)
            {
                // A cell with no formats leaves the style null, so every formatting getter returns
                // its default.
                combinedFormatStyle = cell.CellFormats?.CombinedFormatStyle;
                hasCombinedFormatStyle = combinedFormatStyle != null;
                // Set from the freshly read style, so font always belongs to the current style or
                // is null.
                font = combinedFormatStyle?.Font;
                RaisePropertyChanged(() => Value);
                RaisePropertyChanged(() => CellMargin);
                RaisePropertyChanged(() => BackgroundColor);
                RaisePropertyChanged(() => FontFace);
                RaisePropertyChanged(() => FontSize);
                RaisePropertyChanged(() => FontWeight);
                RaisePropertyChanged(() => CellFontStyle);
                RaisePropertyChanged(() => FontColor);
                RaisePropertyChanged(() => TextDecorations);
                RaisePropertyChanged(() => HasAccountingUnderlines);
                RaisePropertyChanged(() => FontSingleUnderlineThickness);
                RaisePropertyChanged(() => FontDoubleUnderlineThickness);
                RaisePropertyChanged(() => HasBorder);
                RaisePropertyChanged(() => LeftBorderColor);
                RaisePropertyChanged(() => RightBorderColor);
                RaisePropertyChanged(() => TopBorderColor);
                RaisePropertyChanged(() => BottomBorderColor);
                RaisePropertyChanged(() => LeftBorderThickness);
                RaisePropertyChanged(() => RightBorderThickness);
                RaisePropertyChanged(() => TopBorderThickness);
                RaisePropertyChanged(() => BottomBorderThickness);
                RaisePropertyChanged(() => LeftBorderSingleUnderlineVisibility);
                RaisePropertyChanged(() => RightBorderSingleUnderlineVisibility);
                RaisePropertyChanged(() => TopBorderSingleUnderlineVisibility);
                RaisePropertyChanged(() => BottomBorderSingleUnderlineVisibility);
                RaisePropertyChanged(() => LeftBorderDoubleUnderlineVisibility);
                RaisePropertyChanged(() => RightBorderDoubleUnderlineVisibility);
                RaisePropertyChanged(() => TopBorderDoubleUnderlineVisibility);
                RaisePropertyChanged(() => BottomBorderDoubleUnderlineVisibility);
                RaisePropertyChanged(() => DisplayHyperlink);
                RaisePropertyChanged(() => HideHyperlink);
                RaisePropertyChanged(() => ShowExpandCollapseButton);
                RaisePropertyChanged(() => ShowBenchmarkError);
                RaisePropertyChanged(() => BenchmarkValue);
                RaisePropertyChanged(() => HorizontalAlignment);
                RaisePropertyChanged(() => VerticalAlignment);
                RaisePropertyChanged(() => TextAlignment);
                // Cleared only after all notifications, so a later RefreshExpandedState does not
                // repeat the work.
                refreshEventsPending = false;
            }
            else
                refreshEventsPending = true;
        }

        /// <summary>
        /// A light call that always updates IsExpanded and runs the full refresh only when an
        /// earlier refresh was skipped while the row was hidden. In that case IsExpanded is raised
        /// a second time inside RefreshValues.
        /// </summary>
        public void RefreshExpandedState(bool rowVisible)
        {
            RaisePropertyChanged(() => IsExpanded);
            if (rowVisible && refreshEventsPending)
                RefreshValues(rowVisible);
        }

        /// <summary>
        /// Uses BorderConverterUtils to find the side, unlike the other helpers, which use
        /// GetBorderSegment below. A missing segment or a blank color gives a transparent brush.
        /// </summary>
        private SolidColorBrush GetBorderColor(BorderIdentifier borderIdentifier)
        {
            SolidColorBrush brush = Brushes.Transparent;
            if (hasCombinedFormatStyle)
            {
                BorderSegment borderSegment = BorderConverterUtils.GetBorderSegment(combinedFormatStyle.Border, borderIdentifier);
                string color = borderSegment?.BorderColorArgb;
                if (!string.IsNullOrWhiteSpace(color))
                    brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            }

            return brush;
        }

        /// <summary>
        /// Returns 2 when there is no style or the side has no color, so an uncoloured side keeps
        /// width 2 behind a transparent brush. A coloured side maps its LineWeight through
        /// BorderConverterUtils.StrokeThickness.
        /// </summary>
        private int GetBorderThickness(BorderIdentifier borderIdentifier)
        {
            int thickness = 2;
            if (hasCombinedFormatStyle)
            {
                BorderSegment borderSegment = GetBorderSegment(combinedFormatStyle.Border, borderIdentifier);
                if (!string.IsNullOrWhiteSpace(borderSegment?.BorderColorArgb))
                {
                    thickness = BorderConverterUtils.StrokeThickness(borderSegment.LineWeight);
                }
            }
            return thickness;
        }

        /// <summary>
        /// Continuous and Double line styles both show the single line, so a Double border shows it
        /// together with the double line from the next helper.
        /// </summary>
        private Visibility GetBorderSingleUnderlineVisibility(BorderIdentifier borderIdentifier)
        {
            Visibility visibility = Visibility.Collapsed;
            if (hasCombinedFormatStyle)
            {
                BorderSegment borderSegment = GetBorderSegment(combinedFormatStyle.Border, borderIdentifier);
                if (borderSegment.LineStyle == BorderLineStyle.Double || borderSegment.LineStyle == BorderLineStyle.Continuous)
                {
                    visibility = Visibility.Visible;
                }
            }
            return visibility;
        }

        /// <summary>
        /// Only the Double line style shows this second line; Continuous shows the single line
        /// alone.
        /// </summary>
        private Visibility GetBorderDoubleUnderlineVisibility(BorderIdentifier borderIdentifier)
        {
            Visibility visibility = Visibility.Collapsed;
            if (hasCombinedFormatStyle)
            {
                BorderSegment borderSegment = GetBorderSegment(combinedFormatStyle.Border, borderIdentifier);
                if (borderSegment.LineStyle == BorderLineStyle.Double)
                {
                    visibility = Visibility.Visible;
                }
            }
            return visibility;
        }

        /// <summary>
        /// Maps an identifier to the matching side of the border; any value other than the four
        /// sides returns null.
        /// </summary>
        public BorderSegment GetBorderSegment(Core.Olap.Reports.Formatting.Borders.Border border, BorderIdentifier borderSetting)
        {
            BorderSegment segment = null;
            switch (borderSetting)
            {
                case BorderIdentifier.Left:
                    segment = border.LeftBorder;
                    break;
                case BorderIdentifier.Right:
                    segment = border.RightBorder;
                    break;
                case BorderIdentifier.Top:
                    segment = border.TopBorder;
                    break;
                case BorderIdentifier.Bottom:
                    segment = border.BottomBorder;
                    break;
            }

            return segment;
        }
    }
}
