/*
 * Base for the view models that edit one kind of report format, plus the factory that builds the
 * right one. Each instance keeps its Format and the OlapReport it belongs to, both checked for
 * null on construction. Subclasses list the data formats they offer and may override Save to push
 * bound values into the model. Create dispatches on the runtime type of the format, and
 * DetermineDataType works out which .NET type a formatted element holds, using the report's column
 * definitions.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.Cells;
using QuasaRia.Core.Olap.Reports.Formatting.Columns;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats.Booleans;
using QuasaRia.Core.Olap.Reports.Formatting.Fonts;
using QuasaRia.Core.Olap.Reports.Formatting.Rows;
using QuasaRia.Core.Olap.Reports.Formatting.Rows.Conditionals;
using QuasaRia.Core.Olap.Reports.Formatting.Rows.Hierarchies;
using QuasaRia.Core.Olap.Reports.Formatting.Rows.Subtotals;
using QuasaRia.Core.Olap.Reports.Formatting.Title;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Columns;
using QuasaRia.UI.WPF.ViewModels.Formatting.Cells;
using QuasaRia.UI.WPF.ViewModels.Formatting.Columns;
using QuasaRia.UI.WPF.ViewModels.Formatting.Rows.Conditionals;
using QuasaRia.UI.WPF.ViewModels.Formatting.Rows.Hierarchies;
using QuasaRia.UI.WPF.ViewModels.Formatting.Rows.Subtotals;
using QuasaRia.UI.WPF.ViewModels.Formatting.Title;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.UI.WPF.ViewModels.Formatting
{
    public abstract class FormatViewModel : QuasaRiaViewModel
    {
        public FormatViewModel(Format format, OlapReport report)
        {
            Contract.RequiresNotNull(format, nameof(format));
            Contract.RequiresNotNull(report, nameof(report));
            this.Format = format;
            this.report = report;
        }

        public static FormatViewModel Create(Format format, OlapReport report)
        {
            Contract.RequiresNotNull(format, nameof(format));
            Contract.RequiresNotNull(report, nameof(report));

            // The first matching case wins, so any format type that derives from one listed later
            // must stay above it; for example, if LeafLevelFormat or DefaultLabelFormat derive
            // from LevelFormat, moving the LevelFormat case up would send them to the level view
            // model.
            switch (format)
            {
                case ColumnFormat columnFormat:
                    return new ColumnFormatViewModel(columnFormat, report);
                case ColumnHeaderFormat columnHeaderFormat:
                    return new ColumnHeaderFormatViewModel(columnHeaderFormat, report);
                case GrandTotalRowFormat grandTotalRowFormat:
                    return new GrandTotalRowFormatViewModel(grandTotalRowFormat, report);
                case SubtotalRowFormat subtotalRowFormat:
                    return new SubtotalRowFormatViewModel(subtotalRowFormat, report);
                case ParentChildHierarchyNodeFormat parentChildHierarchyNodeFormat:
                    return new ParentChildHierarchyNodeFormatViewModel(parentChildHierarchyNodeFormat, report);
                case LeafLevelFormat leafLevelFormat:
                    return new LeafLevelFormatViewModel(leafLevelFormat, report);
                case DefaultLabelFormat defaultLabelFormat:
                    return new DefaultLabelFormatViewModel(defaultLabelFormat, report);
                case LevelFormat levelFormat:
                    return new LevelFormatViewModel(levelFormat, report);
                case ConditionalRowFormat conditionalRowFormat:
                    return new ConditionalRowFormatViewModel(conditionalRowFormat, report);
                case ConditionalCellFormat conditionalCellFormat:
                    return new ConditionalCellFormatViewModel(conditionalCellFormat, report);
                case TitleFormat titleFormat:
                    return new TitleFormatViewModel(titleFormat, report);
            }



            // Any format type without a case above ends here.
            throw new NotImplementedException("Unknown type: " + format.GetType().Name + ".");
        }


        protected OlapReport report;
        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public Format Format { get; private set; }

        public virtual string Caption => Format.Caption;

        /// <summary>
        /// Each subclass lists the data formats its element may use.
        /// </summary>
        protected abstract IEnumerable<DataFormat> AvailableDataFormats();

        /// <summary>
        /// Saves any modified data in data bound control to the model
        /// </summary>
        public virtual void Save() { }

        /// <summary>
        /// Gets a System.Type that represents the data type of the element
        /// </summary>
        /// <param name="format">
        /// The IHasPlacementTuple interface provides access to the element's placement tuple
        /// </param>
        /// <param name="isValueColumn">true if the element is a value column</param>
        /// <returns></returns>
        protected Type DetermineDataType(IHasPlacementTuple format, bool isValueColumn)
        {

            // Worked cases: a value column gives decimal; a matched attribute-dimension column or
            // an element with no matching column stays string; any other matched column takes the
            // data type of the first Dimension in its tuple, for example DateTime.
            Type dataType = typeof(string);

            if (isValueColumn)
            {
                // Value columns are treated as decimal without looking at the report.
                dataType = typeof(decimal);
            }
            else
            {
                // Finds the column definition whose tuple equals the element's placement tuple
                // under ==; with no match the result stays string.
                var columnDef = report
                    .ColumnDefinitions
                    .FirstOrDefault(c => c.Tuple == format.PlacementTuple);

                // Attribute-dimension columns keep string; for other columns a tuple with no
                // Dimension gives null from FirstOrDefault, and reading DataSourceDataType then
                // throws NullReferenceException.
                if (columnDef != null && columnDef.ColumnType != ColumnType.AttributeDimension)
                {
                    dataType = format
                        .PlacementTuple
                        .OfType<Dimension>()
                        .FirstOrDefault()
                        .DataSourceDataType;
                }
            }



            return dataType;
        }
    }
}
