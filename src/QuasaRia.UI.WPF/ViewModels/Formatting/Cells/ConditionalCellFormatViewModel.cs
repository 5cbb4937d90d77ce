/*
 * Edits a conditional cell format by adding an editable description and a collection of format
 * conditions to the base cell-format editing. The constructor gives that collection the format,
 * the report, the decimal data formats and the dimensions from both report axes. Save lets the
 * base class save first and then saves the conditions.
 */
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Reports.Formatting.Cells;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.UI.WPF.ViewModels.Formatting.ConditionalFormatting;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.Cells
{
	public class ConditionalCellFormatViewModel : CellFormatViewModel
	{
		public ConditionalFormatCollectionViewModel FormatConditions { get; private set; }

		ConditionalCellFormat conditionalCellFormat;

		public string Description
		{
			// Reads and writes straight through to the wrapped format, so description edits reach
			// the model at once rather than on Save.
			get => conditionalCellFormat.Description;
			set
			{
				if (Description != value)
				{
					conditionalCellFormat.Description = value;
					RaisePropertyChanged(() => Description);
				}
			}
		}

		public ConditionalCellFormatViewModel(ConditionalCellFormat format, OlapReport report) : base(format, report)
		{
			conditionalCellFormat = format;
			// Union removes dimensions that are on both axes and lists down-axis dimensions first.
			var dimensions = report.DownAxis.Dimensions.Union(report.AcrossAxis.Dimensions);
			FormatConditions = new ConditionalFormatCollectionViewModel();
			// Calls the override below, so conditions can only offer data formats for decimal
			// values.
			var availableDataFormats = AvailableDataFormats();
			FormatConditions.Initialize(conditionalCellFormat, report, availableDataFormats, dimensions);
		}

		public override void Save()
		{
			base.Save();
			FormatConditions.Save();
		}

		protected override IEnumerable<DataFormat> AvailableDataFormats()
		{
			return IocContainer.Instance.Get<DataFormatCollection>().DataFormatsForType(typeof(decimal));
		}
	}
}
