/*
 * Turns one OLAP query result and its report into a DataGridViewModel in a single Build call:
 * column, row and cell view models, the report title, stylesheet text and CSS custom properties.
 * Every style passes through ruleSetsToWebFormatStyle, so rule sets that compare equal share one
 * WebFormatStyle. The stylesheet is produced from that dictionary only after every view model
 * exists. Frozen columns get sticky positioning with left offsets computed once from column
 * widths. The instance is single-use, keeping the model, offsets and a warning flag between calls.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Helpers.Formatting;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.Columns;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Olap.Reports.Results;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Columns;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Validation;
using QuasaRia.WebReader.Components.CSS;
using QuasaRia.WebReader.Components.Grid.CSS;
using QuasaRia.WebReader.Components.Reports.ReportTitle;


namespace QuasaRia.WebReader.Components.Grid.ViewModels;

public class DataGridViewModelFactory
{
    private readonly OlapQueryResult olapQueryResult;
    private readonly OlapReport olapReport;
    /// <summary>
    /// Assigned at the start of Build; it also guards against a second Build and collects
    /// validation messages while cells are formatted.
    /// </summary>
    private DataGridViewModel dataGridViewModel = null!;
    /// <summary>
    /// Keeps the default-width warning to one message per build, however many frozen columns lack a
    /// width.
    /// </summary>
    private bool sentWarningAboutFixedColsWithAutoWidth;
    /// <summary>
    /// The left offsets of the frozen columns, by column index; worked out for the first frozen cell.
    /// </summary>
    private int[] frozenColumnLeftOffsets;
    private ReportFormatting ReportFormatting => olapReport.Formatting;

    /// <summary>
    /// Keyed by CSSRuleSet, so sharing depends on how CSSRuleSet compares for equality.
    /// </summary>
    private readonly Dictionary<CSSRuleSet, WebFormatStyle> ruleSetsToWebFormatStyle = new Dictionary<CSSRuleSet, WebFormatStyle>();



    public DataGridViewModelFactory(OlapQueryResult olapQueryResult, OlapReport olapReport)
    {
        Contract.RequiresNotNull(olapQueryResult, nameof(olapQueryResult));
        Contract.RequiresNotNull(!olapQueryResult.ReportCancelled, nameof(olapQueryResult.ReportCancelled));
        this.olapQueryResult = olapQueryResult;
        this.olapReport = olapReport;
    }

    public DataGridViewModel Build()
    {
        // A second call fails this contract because dataGridViewModel is already set.
        Contract.Requires(dataGridViewModel == null, "This factory should only be used once per OlapQueryResult");

        dataGridViewModel = new DataGridViewModel();
        dataGridViewModel.UseVirtualization = ShouldUseRowVirtualization();

        // Must be set before GenerateTableRowViewModels, because CreateTableCellViewModel reads
        // HierarchiesEnabled from it.
        dataGridViewModel.ReportHierarchyViewModel = BuildReportHierarchyViewModel();

        dataGridViewModel.Columns = GenerateColumnViewModels();
        dataGridViewModel.Rows = GenerateTableRowViewModels();
        dataGridViewModel.ReportTitleViewModel = GenerateReportTitleViewModel();


        // Runs after columns, rows and title, so the dictionary already holds every style they
        // registered.
        var allWebFormatStyleRuleSets = ruleSetsToWebFormatStyle.Values;
        dataGridViewModel.ReportFormatStylesCSS = DataGridStylingHelper.GenerateReportFormatStylesCSS(allWebFormatStyleRuleSets);
        dataGridViewModel.CSSCustomProperties = DataGridStylingHelper.CalculateCustomProperties(olapReport.Formatting);

        // Needs Rows set; only rows whose RowVisible is true reach VisibleRows.
        CalculateVisibleRows(dataGridViewModel);

        return dataGridViewModel;
    }

    public static DataGridViewModel BuildEmpty() => new DataGridViewModel();

    /// <summary>
    /// Note -
    /// This method is quite intensive. It is worth duplicating it, rather than rely on
    /// DataGridViewModel being pre-initalised to make sure <see cref="DataGridViewModel.VisibleRows" /> is never stale.
    /// </summary>
    public static void CalculateVisibleRows(DataGridViewModel viewModel)
    {
        viewModel.VisibleRows = viewModel.Rows.Where(x => x.ResultsRowView.RowVisible).ToList();
    }

    #region Create Methods

    private ReportHierarchyViewModel BuildReportHierarchyViewModel()
    {
        var viewModel = new ReportHierarchyViewModel();

        // With no hierarchies plugin or no active hierarchy, HierarchiesEnabled stays false and
        // ParentFirst unset.
        var activeHierarchy = olapReport.PluginManager.GetIfExists<HierarchiesPlugin>()?.ActiveHierarchy();

        if (activeHierarchy?.ExpandCollapseEnabled == true)
        {
            viewModel.HierarchiesEnabled = true;
            viewModel.ParentFirst = activeHierarchy.ParentFirst;
        }

        return viewModel;
    }

    private ReportTitleViewModel GenerateReportTitleViewModel()
    {
        var viewModel = new ReportTitleViewModel();

        // Title fields stay unset unless a ReportTitlePlugin exists and is enabled; its style
        // joins the shared dictionary.
        if (olapReport.PluginManager.TryGet<ReportTitlePlugin>(out var reportTitle) && reportTitle.Enabled)
        {
            viewModel.Title = reportTitle.CurrentReportTitle;

            var cssStyle = FormatStyleToCSSRuleSetConverter.Convert(reportTitle.Format.FormatStyle);
            var webFormatStyle = GetOrCreateWebFormatStyleFromRuleSet(cssStyle);
            viewModel.WebFormatStyle = webFormatStyle;

            viewModel.Caption = reportTitle.Format.Caption;
        }

        return viewModel;
    }

    private ICollection<TableColumnViewModel> GenerateColumnViewModels()
    {
        var tableColumns = new List<TableColumnViewModel>();

        foreach (var columnHeader in olapQueryResult.ResultsView.ColumnHeaders)
        {
            var ruleSet = CreateCSSRuleSetFromColumnHeader(columnHeader);
            var webFormatStyle = GetOrCreateWebFormatStyleFromRuleSet(ruleSet);

            var tableColumn = new TableColumnViewModel
            {
                Caption = columnHeader.Caption,
                ColumnHeaderWebFormatStyle = webFormatStyle
            };

            tableColumns.Add(tableColumn);
        }

        return tableColumns;
    }

    private bool ShouldUseRowVirtualization()
    {
        // Pragmatic decision - virtualization is worth it for large reports only.

        var cellCount = olapQueryResult.SizeOfResult * olapQueryResult.ColumnHeaders.Count;
        return cellCount > 10000;
    }

    private List<TableRowViewModel> GenerateTableRowViewModels()
    {
        var tableRowViewModels = new List<TableRowViewModel>(olapQueryResult.ResultsView.Count);

        foreach (var resultsRow in olapQueryResult.ResultsView)
        {
            tableRowViewModels.Add(CreateTableRowViewModel(resultsRow));
        }

        return tableRowViewModels;
    }

    private TableRowViewModel CreateTableRowViewModel(ResultsRowView resultsRowView)
    {
        var tableCellViewModels = CreateCellViewModels(resultsRowView);

        var ruleSetFromRowView = CreateCSSRuleSetFromRowView(resultsRowView);

        TableRowViewModel tableRowViewModel;

        // Only rows with a row height get their own style; others use the two-argument
        // constructor, leaving HasRowStyle false.
        if (ruleSetFromRowView != null)
        {
            var webFormatStyle = GetOrCreateWebFormatStyleFromRuleSet(ruleSetFromRowView);
            tableRowViewModel = new TableRowViewModel(tableCellViewModels, resultsRowView, webFormatStyle);
        }
        else
        {
            tableRowViewModel = new TableRowViewModel(tableCellViewModels, resultsRowView);
        }


        return tableRowViewModel;
    }

    private ICollection<TableCellViewModel> CreateCellViewModels(ResultsRowView resultsRowView)
    {
        var tableCellViewModels = new List<TableCellViewModel>(resultsRowView.Count);

        foreach (var dataCellView in resultsRowView)
        {
            tableCellViewModels.Add(CreateTableCellViewModel(dataCellView));
        }

        return tableCellViewModels;
    }

    private TableCellViewModel CreateTableCellViewModel(DataCellView dataCellView)
    {
        var formattedValue = FormatCell(dataCellView);
        // The cell style combines the cell's own formats with the frozen-column rules for its
        // column.
        var webFormatStyle = GetOrCreateWebFormatStyleFromFormatStyle(dataCellView.CellFormats, dataCellView.ColumnHeader);

        var tableCellViewModel = new TableCellViewModel(dataCellView, formattedValue, webFormatStyle);

        // Without hierarchies, RequiresHierarchyFormatting keeps its default false.
        if (dataGridViewModel.ReportHierarchyViewModel.HierarchiesEnabled)
        {
            tableCellViewModel.RequiresHierarchyFormatting = dataCellView.IsExpandCollapseColumn;
        }

        return tableCellViewModel;
    }

    private CSSRuleSet CreateCSSRuleSetFromColumnHeader(ColumnHeader columnHeader)
    {
        CSSRuleSet result;

        // Without a merged header format the header starts from an empty rule set, still receiving
        // frozen and width rules.
        var formatStyle = ReportFormatting.MergedColumnHeaderFormat(columnHeader.Tuple)?.FormatStyle;
        if (formatStyle != null)
        {
            // Fetch registered colummHeaderFormat
            result = FormatStyleToCSSRuleSetConverter.Convert(formatStyle);
        }
        else
        {
            result = new CSSRuleSet();
        }

        var columnFormat = GetColumnFormat(columnHeader);

        // The ordinal is what frozen handling compares with FrozenColumnCount and uses to index
        // the offsets.
        var ordinal = olapQueryResult.ResultsView.ColumnHeaders.IndexOf(columnHeader);
        Contract.Requires(ordinal >= 0, "Could not find ColumnHeader within ResultsView.ColumnHeaders");

        // Frozen handling runs before width handling on the same columnFormat, so a frozen column
        // without a width gets the 200 default written into it and then emitted as its width
        // rules.
        HandleFrozenColumnFormatting(result, columnFormat, ordinal, true);
        HandleColumnWidthFormatting(result, columnFormat);

        return result;
    }

    private ColumnFormat GetColumnFormat(ColumnHeader columnHeader)
    {
        // Columns of type Value are passed as column selectors when the format is looked up.
        var isColumnSelector = columnHeader.ColumnType == ColumnType.Value;
        return ReportFormatting.ColumnFormat(columnHeader.Tuple, isColumnSelector);
    }

    private static void HandleColumnWidthFormatting(CSSRuleSet result, ColumnFormat columnFormat)
    {
        // A set width is pinned by equal width, min-width and max-width, e.g. ColumnWidth 120
        // gives all three as 120px.
        if (columnFormat.ColumnWidth.HasValue)
        {
            var columnWidth = $"{columnFormat.ColumnWidth}px";
            result.AddRule("width", columnWidth);
            result.AddRule("min-width", columnWidth);
            result.AddRule("max-width", columnWidth);
        }
        else
        {
            // 1px width column gets overridden by other constraining rules added.
            result.AddRule("width", "1px");
        }
    }

    private void HandleFrozenColumnFormatting(CSSRuleSet ruleSet, ColumnFormat columnFormat, int columnIndex, bool isColumnHeader)
    {
        // Adds nothing when freezing is off (count zero or less) or the index is at or past the
        // count; e.g. with FrozenColumnCount 2, only columns 0 and 1 become sticky.
        var frozenColumnCount = ReportFormatting.FrozenColumnCount;

        if (frozenColumnCount <= 0)
        {
            return;
        }

        if (columnIndex >= frozenColumnCount)
        {
            // Skip columns outside of freeze indexes.
            return;
        }

        ruleSet.AddRule("position", "sticky");

        // A null or zero width is replaced with 200 on the passed ColumnFormat itself, and the
        // first such column in a build adds the one warning.
        if (columnFormat.ColumnWidth is null or 0)
        {
            columnFormat.ColumnWidth = 200;

            if (sentWarningAboutFixedColsWithAutoWidth == false)
            {
                var validationMessage = new ValidationMessage()
                {
                    Level = ValidationLevel.Warning,
                    Message = "The Reader WebApp requires that column widths are set for all of the frozen columns in this report. There are some frozen columns with a width setting of 'auto' that have been given a default width."
                };

                dataGridViewModel.ValidationMessages.Add(validationMessage);
                sentWarningAboutFixedColsWithAutoWidth = true;
            }
        }

        // Every frozen cell of a column has the same offset, so the offsets are worked out once.
        frozenColumnLeftOffsets ??= GetFrozenColumnLeftOffsets(frozenColumnCount);
        // columnIndex is below FrozenColumnCount and, coming from IndexOf, below the header count,
        // so it lies within the array, whose length is the smaller of the two.
        var leftValue = frozenColumnLeftOffsets[columnIndex];
        ruleSet.AddRule("left", $"{leftValue}px");
        // Frozen headers get z-index 10 and frozen body cells 5, so headers stack above body
        // cells.
        var zIndex = 5;
        if (isColumnHeader) zIndex += 5;

        ruleSet.AddRule("z-index", zIndex.ToString());
        // Body cells with their own background keep it, and headers never receive this default.
        if (isColumnHeader == false && ruleSet.ContainsRule("background-color") == false)
            // Apply theme-based body background colour (white or black). If other default is needed, this should be configurable.
            ruleSet.AddRule("background-color", "var(--bs-body-bg)");
    }

    /// <summary>
    /// The left offset of each frozen column is the sum of the widths of all earlier columns, a
    /// missing or zero width counting as 200. Example: index 2 after columns of 100px and 150px
    /// gives left 250px.
    /// </summary>
    private int[] GetFrozenColumnLeftOffsets(int frozenColumnCount)
    {
        var columnHeaders = olapQueryResult.ResultsView.ColumnHeaders;
        var offsets = new int[Math.Min(frozenColumnCount, columnHeaders.Count)];
        // Index 0 keeps offset 0; each later offset adds the previous column's width, and checked
        // arithmetic throws OverflowException rather than wrapping.
        for (var index = 1; index < offsets.Length; index++)
        {
            var width = GetColumnFormat(columnHeaders[index - 1]).ColumnWidth;
            offsets[index] = checked(offsets[index - 1] + (width is null or 0 ? 200 : width.Value));
        }

        return offsets;
    }

    private static CSSRuleSet CreateCSSRuleSetFromRowView(ResultsRowView resultsRowView)
    {
        // Returns null, not an empty rule set, when there is no row format or row height, which
        // tells CreateTableRowViewModel to leave the row unstyled.
        CSSRuleSet result = null;

        if (resultsRowView.RowFormat != null)
        {
            if (resultsRowView.RowFormat.RowHeight != null)
            {
                result = new CSSRuleSet();
                result.AddRule("height", $"{resultsRowView.RowFormat.RowHeight}px");
            }
        }

        return result;
    }

    /// <summary>
    /// Equal rule sets return the WebFormatStyle stored first, so each distinct rule set yields one
    /// instance shared by every header, row or cell using it.
    /// </summary>
    private WebFormatStyle GetOrCreateWebFormatStyleFromRuleSet(CSSRuleSet ruleSet)
    {
        if (!ruleSetsToWebFormatStyle.TryGetValue(ruleSet, out var webFormatStyle))
        {
            webFormatStyle = new WebFormatStyle(ruleSet);
            ruleSetsToWebFormatStyle.Add(ruleSet, webFormatStyle);
        }

        return webFormatStyle;
    }

    private WebFormatStyle GetOrCreateWebFormatStyleFromFormatStyle(EffectiveFormatStyle effectiveFormatStyle, ColumnHeader columnHeader)
    {
        // A new rule set is converted per cell, and frozen rules are added before the lookup so
        // equal cells in the same frozen column can share one style.
        var ruleSet = FormatStyleToCSSRuleSetConverter.Convert(effectiveFormatStyle);

        var ordinal = olapQueryResult.ResultsView.ColumnHeaders.IndexOf(columnHeader);
        Contract.Requires(ordinal >= 0, "Could not find ColumnHeader within ResultsView.ColumnHeaders");
        var columnFormat = GetColumnFormat(columnHeader);
        HandleFrozenColumnFormatting(ruleSet, columnFormat, ordinal, false);

        return GetOrCreateWebFormatStyleFromRuleSet(ruleSet);
    }

    private string FormatCell(DataCellView dataCellView)
    {
        // Zero handling comes from the report's formatting and applies to every cell.
        return CellFormatter.FormatCellValue(dataCellView, ReportFormatting.ZeroHandling);
    }

    #endregion
}
