/*
 * Pairs a dimension with a bindable list of its members; DimensionCaption reads through Dimension,
 * so Dimension must be set first.
 */
using System.Collections.ObjectModel;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;

namespace QuasaRia.UI.WPF.Models
{
	public class DimensionMembersModel
	{
		public Dimension Dimension { get; set; }

		public string DimensionCaption => Dimension.Caption;

		public ObservableCollection<Member> Members { get; set; }

		public DimensionMembersModel()
		{
		}
	}
}
