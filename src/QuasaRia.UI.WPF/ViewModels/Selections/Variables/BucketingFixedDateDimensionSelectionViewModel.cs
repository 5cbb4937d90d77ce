/*
 * Presents a bucketing fixed-date variable selection as an editable date: FixedDate reads the
 * variable member's code value as a date and writes through the dimension's UpdateFixedDate,
 * raising FixedDate and the selection-changed notification. Validate and UpdateAvailableDimensions
 * do nothing.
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
	public class BucketingFixedDateDimensionSelectionViewModel : VariableSelectionViewModel
	{
		private BucketingFixedDateVariableSelection selection;
		private OlapReport report;

		public BucketingFixedDateVariableDimension Dimension { get; private set; }

		public DateTime FixedDate
		{
			get { return Dimension.VariableMember.CodeValue.GetValueAsDateTime(); }
			set
			{
				// Equal dates are ignored, so setting the same value again raises no notification
				// and no selection change.
				if (value != FixedDate)
				{
					Dimension.UpdateFixedDate(value);
					RaisePropertyChanged(() => FixedDate);
					NotifySelectionChanged();
				}
			}
		}

		public BucketingFixedDateDimensionSelectionViewModel(BucketingFixedDateVariableSelection selection,
			OlapReport report)
		{
			Contract.RequiresNotNull(selection, "selection");
			Contract.RequiresNotNull(report, "report");
			this.selection = selection;
			this.report = report;
			Dimension = (BucketingFixedDateVariableDimension) selection.Dimension;
			Selection = selection;
		}

		public override void Validate()
		{
		}

		public override void UpdateAvailableDimensions(IEnumerable<Dimension> dimensions)
		{
		}
	}
}
