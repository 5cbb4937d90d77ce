/*
 * Settings for a grand total: candidate dimensions, the chosen one, a caption defaulting to "Grand
 * Total:", and its placement. DisplaySetting defaults to BeforeDataRows as the first enum value.
 */
using System.Collections.ObjectModel;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;

namespace QuasaRia.UI.WPF.Models
{
	public class TotalModel
	{
		public ObservableCollection<Dimension> AvailableDimensions { get; private set; }

		public Dimension SelectedDimension { get; set; }

		public string Caption { get; set; } = "Grand Total:";

		public Display DisplaySetting { get; set; }

		public TotalModel()
		{
			AvailableDimensions = new ObservableCollection<Dimension>();
		}

		public enum Display
		{
			BeforeDataRows,

			AfterDataRows
		}
	}
}
