/*
 * Holds a flat, observable list of dimensions plus one selected dimension for binding; Create
 * copies the given dimensions into a new instance in their enumeration order.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Extensions;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionBasicView
{
	public class DimensionBasicViewModel : QuasaRiaViewModel
	{
		private Dimension selectedDimension;

		public ObservableCollection<Dimension> Dimensions { get; } = new ObservableCollection<Dimension>();

		public Dimension SelectedDimension
		{
			get
			{
				return selectedDimension;
			}
			set
			{
				if (selectedDimension != value)
				{
					selectedDimension = value;
					// Raised only when the reference changes, so assigning the same dimension
					// again notifies nobody.
					RaisePropertyChanged(() => SelectedDimension);
				}
			}
		}

		public static DimensionBasicViewModel Create(IEnumerable<Dimension> dimensionsForViewModel)
		{
			DimensionBasicViewModel viewModel = new DimensionBasicViewModel();

			dimensionsForViewModel.ForEach(viewModel.Dimensions.Add);

			return viewModel;
		}
	}
}
