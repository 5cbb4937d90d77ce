using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.Columns;
using QuasaRia.Core.Olap.Reports.Formatting.Defaults;
using QuasaRia.Core.Olap.Reports.Results;
using QuasaRia.Core.Reports.Olap.Columns;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.UI.WPF.Application.ViewModels.Reports.Results;

namespace QuasaRia.UI.WPF.Application.Layout
{
    /// <summary>
    /// A DataGridTemplateColumn that has the bindings for the header and data cells already wired up.
    /// </summary>
    public class QuasaRiaGridColumn : DataGridTemplateColumn
    {
        public OlapTuple? Tuple { get; set; }

        public string? ColumnName { get; set; }

        public string? Caption { get; set; }

        /// <summary>
        /// The element unique names required to display the column.  If the tuple is null (as for the 'Actual' column) then null is returned.
        /// </summary>
        public string? ElementUniqueNames => Tuple?.ElementUniqueNames;

        /// <summary>
        /// The header cell instance for the column
        /// </summary>
        public HeaderCellView HeaderCell { get; set; }

        /// <summary>
        /// The header cell view model instance for the column.  It exposes the CellProperties and CellValue
        /// on the <see ref="HeaderCell">HeaderCell</see>, so the UI can bind to them.
        /// </summary>
        public DataCellViewModel HeaderCellViewModel { get; set; }
        
        /// <summary>
        /// Set by BuildTemplates; RefreshColumnWidth dereferences it, so it must not run before
        /// BuildTemplates.
        /// </summary>
        private ColumnHeader columnHeader;

        /// <summary>
        /// Refreshes the configured column width
        /// </summary>
        /// <param name="formatting"></param>
        public void RefreshColumnWidth(ReportFormatting formatting)
        {
            var isTotalColumn = columnHeader.ColumnType == ColumnType.Value;
            
            // Only a ColumnFormat with a width changes Width; otherwise the existing width is
            // kept.
            var softRule = formatting.ColumnFormat(Tuple, isTotalColumn);

            if (softRule is ColumnFormat columnFormat)
            {
                if (columnFormat.ColumnWidth.HasValue)
                {
                    Width = (double) columnFormat.ColumnWidth.Value;
                }
            }
        }

        /// <summary>
        /// Creates a new QuasaRiaGridColumn
        /// </summary>
        /// <param name="columnHeader">The column header</param>
        /// <param name="columnCaption">The caption of the column</param>
        /// <param name="benchmarkCaption">The optional caption of the benchmark column</param>
        /// <param name="formatting">The report formatting information</param>
        /// <param name="columnNum">The zero-based index of the column in the report</param>
        /// <param name="lastColumn">The index of the last column in the report</param>
        public void BuildTemplates(ColumnHeader columnHeader, string columnCaption, string benchmarkCaption, ReportFormatting formatting, int columnNum, int lastColumn)
        {
            // ColumnName must match a row property such as "Column2", or the cell binding finds
            // nothing.
            Contract.RequiresNotNullOrEmpty(ColumnName, nameof(ColumnName));
            Contract.RequiresNotNull(Tuple, "Tuple");

            this.columnHeader = columnHeader;

            RefreshColumnWidth(formatting);
            
            // Data cells bind to the row's dynamic property, while the header binds to this
            // column's HeaderCellViewModel.
            var binding = new Binding(ColumnName);

            CellTemplate = CreateDataTemplate("DataCellTemplate", binding);

            binding = new Binding(nameof(HeaderCellViewModel));
            // The header binding uses this column as its source, since a header has no row data
            // context.
            binding.Source = this;
            HeaderTemplate = CreateDataTemplate("HeaderCellTemplate", binding);
            
            // Create HeaderCell
            var dataCell = new DataCell(Tuple);
            dataCell.Value = new Variant(columnCaption);
            
            // A benchmark caption is shown as a variance only when it is present and different
            // from the column caption.
            if (benchmarkCaption != null && columnCaption != benchmarkCaption)
            {
                var properties = dataCell.Benchmark;
                properties.Value = new Variant(benchmarkCaption);
                properties.HasValueVariance = true;
            }

            // The first and last flags let the effective style handle edge borders at the grid's
            // outer columns.
            bool isFirstColumn = columnNum == 0;
            bool isLastColumn = columnNum == lastColumn;
            
            // Create formatting - start with default format formatting
            DefaultFormat defaultDataHeaderFormat = formatting.DefaultFormat(DefaultFormatType.DefaultColumnHeader, false);
            FormatStyle formatStyle = formatting.ColumnHeaderFormat(Tuple)?.FormatStyle;

            // With no column header format, an empty style is layered over the data header
            // default.
            if (formatStyle == null)
            {
                dataCell.CellFormats = new EffectiveFormatStyle(new FormatStyle(), defaultDataHeaderFormat.FormatStyle, null, true, true, isFirstColumn, isLastColumn); 
            }
            else
            {
                FormatStyle mergedFormats = formatStyle.Merge(defaultDataHeaderFormat.FormatStyle);
                
                // Unlike other 'inherited' style elements (e.g. colours, the resultant borders can be different even if the border properties are inherited.)
                // This is because the row formats sometimes don't have borders, but when asking for any other row via Formatting.GetEffectiveRowFormat(),
                // the borders of the alternate colours are inherited from rows before.
                // For example a report with only a single column defined will have different top border from colour 'A' vs colour 'B' as row 1 might be 'A' which inherits
                // a border, but row 2 might be 'B' which doesn't.
                // 
                // A more thorough alternative may be to figure out where the inherited style's border has come from instead but that's more difficult for all other styles apart from borders.
                if (defaultDataHeaderFormat.FormatStyle.Border.HasBorder)
                {
                    // A border is taken from the default only where the merged border is inherited
                    // and the default sets its own, so an explicit column border always wins.
                    if (mergedFormats.Border.TopBorder.IsInherited && !defaultDataHeaderFormat.FormatStyle.Border.TopBorder.IsInherited)
                    {
                        mergedFormats.Border.TopBorder.Merge(defaultDataHeaderFormat.FormatStyle.Border.TopBorder);
                    }
                    
                    if (mergedFormats.Border.BottomBorder.IsInherited && !defaultDataHeaderFormat.FormatStyle.Border.BottomBorder.IsInherited)
                    {
                        mergedFormats.Border.BottomBorder.Merge(defaultDataHeaderFormat.FormatStyle.Border.BottomBorder);    
                    }
                }

                dataCell.CellFormats = new EffectiveFormatStyle(formatStyle, mergedFormats, null, true, true, isFirstColumn, isLastColumn); 
            }

            // Bind the HeaderCell to the HeaderCellViewModel which is exposed on this object so that the CellTemplate.HeaderTemplate can access it 
            HeaderCell = new HeaderCellView(columnHeader, dataCell);

            // The header view model is always visible and uses the report's zero handling.
            HeaderCellViewModel = new DataCellViewModel(HeaderCell, rowVisible: true, formatting.ZeroHandling);
        }

        /// <summary>
        /// Creates a new WPF DataTemplate with the given content
        /// </summary>
        /// <param name="templateKey">The template key in the XAML resources</param>
        /// <param name="contentBinding">The binding for the ContentPresenter</param>
        /// <returns>A new instance of a WPF DataTemplate</returns>
        private DataTemplate CreateDataTemplate(string templateKey, Binding contentBinding)
        {   
            // Create the template with no content.
            var template = new DataTemplate();

            // Without a main window the template stays empty and the column shows nothing; once a
            // window exists, mainLayoutGrid and templateKey must exist or this throws.
            var mainWindow = System.Windows.Application.Current?.MainWindow;

            if (mainWindow != null)
            {
                // Find the WPF template, which contains a ContentPresenter element that will be used to display the content
                var wpfTemplate = (DataTemplate) ((Grid) mainWindow.FindName("mainLayoutGrid")).FindResource(templateKey);

                // We create the FrameworkElementFactory that corresponds to ContentPresenter
                var factory = new FrameworkElementFactory(typeof(ContentPresenter));
                // The named XAML template renders the content, and the binding supplies the object
                // it shows.
                factory.SetValue(ContentPresenter.ContentTemplateProperty, wpfTemplate);

                // Bind the ContentPresenter content to the given binding
                factory.SetBinding(ContentPresenter.ContentProperty, contentBinding);

                // Assign this factory to the ContentPresenter visual tree
                template.VisualTree = factory;
            }
            
            return template;
        }
    }
}
