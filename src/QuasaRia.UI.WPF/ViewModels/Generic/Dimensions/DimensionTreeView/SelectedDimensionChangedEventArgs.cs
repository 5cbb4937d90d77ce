/*
 * Event data carrying the newly selected dimension, fixed at construction; the constructor accepts
 * null without a check.
 */
using QuasaRia.Core.Olap.Elements.Dimensions;
using System;

namespace QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView
{
	public class SelectedDimensionChangedEventArgs : EventArgs
	{
		public Dimension SelectedDimension { get; private set; }

		public SelectedDimensionChangedEventArgs(Dimension selectedDimension)
		{
			SelectedDimension = selectedDimension;
		}
	}
}
