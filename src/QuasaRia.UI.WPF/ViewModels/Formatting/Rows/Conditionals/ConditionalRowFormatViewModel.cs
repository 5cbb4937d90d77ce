/*
 * Edits a conditional row format: the base row settings, an editable description, and an embedded
 * list of format conditions. Unlike the column default, the conditions are edited inline and not
 * in a dialog, and they are saved together with the row.
 */
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Reports.Formatting.Rows;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Axes;
using QuasaRia.UI.WPF.ViewModels.Formatting.ConditionalFormatting;
using System.Linq;

using static QuasaRia.Core.Contracts.Contract;
using QuasaRia.Core.Olap.Reports.Formatting.Rows.Conditionals;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.Rows.Conditionals
{
    public class ConditionalRowFormatViewModel : RowFormatViewModel
    {
        ConditionalRowFormat conditionalRowFormat;

        public ConditionalFormatCollectionViewModel FormatConditions { get; private set; }

        public string Description
        {
            get
            {
                return conditionalRowFormat.Description;
            }
            set
            {
                if (this.Description != value)
                {
                    conditionalRowFormat.Description = value;
                    RaisePropertyChanged(() => this.Description);
                }
            }
        }

        public ConditionalRowFormatViewModel(ConditionalRowFormat format, OlapReport report)
            : base(format, report)
        {
            this.conditionalRowFormat = format;

            // Label dimensions come from both report axes, with duplicates removed by Union.
            var dimensions = report.DownAxis.Dimensions.Union(report.AcrossAxis.Dimensions);
            this.FormatConditions = new ConditionalFormatCollectionViewModel();
            // No data formats are supplied for row conditions, so every condition entry gets an
            // empty list.
            this.FormatConditions.Initialize(conditionalRowFormat, report, Enumerable.Empty<QuasaRia.Core.Olap.Reports.Formatting.DataFormats.DataFormat>(), dimensions);
        }

        public override void Save()
        {
            base.Save();
            // Replaces the row format's conditions with the edited clones, after the base settings
            // are saved.
            this.FormatConditions.Save();
        }
    }
}
