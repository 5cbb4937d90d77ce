/*
 * Presents an as-of date variable selection as an editable date: reads come from the selection's
 * AsOfDateTime, writes go through the dimension's UpdateAsOfDate and then raise AsOfDate and the
 * selection-changed notification. Validate and UpdateAvailableDimensions do nothing, and Refresh
 * lets a caller re-raise AsOfDate after the date changed elsewhere.
 */
using System;
using System.Collections.Generic;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Selections.Variables;
using QuasaRia.Core.Reports.Olap;

namespace QuasaRia.UI.WPF.ViewModels.Selections.Variables
{
	public class AsOfDateVariableSelectionViewModel : VariableSelectionViewModel
	{
		private AsOfDateVariableSelection selection;
		private OlapReport report;

		public AsOfDateVariableDimension Dimension
		{
			// Casts the selection's dimension on every read; a dimension of another type throws
			// InvalidCastException here.
			get { return (AsOfDateVariableDimension) selection.Dimension; }
		}

		public DateTime AsOfDate
		{
			get { return selection.AsOfDateTime; }
			set
			{
				if (value != AsOfDate)
				{
					Dimension.UpdateAsOfDate(value);
					RaisePropertyChanged(() => AsOfDate);
					NotifySelectionChanged();
				}
			}
		}

		public AsOfDateVariableSelectionViewModel(AsOfDateVariableSelection selection, OlapReport report)
		{
			Contract.RequiresNotNull(selection, "selection");
			Contract.RequiresNotNull(report, "report");

			this.selection = selection;
			this.report = report;
			Selection = selection;
		}

		public override void Validate()
		{
		}

		public override void UpdateAvailableDimensions(IEnumerable<Dimension> dimensions)
		{
		}

		public void Refresh()
		{
			RaisePropertyChanged(() => AsOfDate);
		}
	}
}
