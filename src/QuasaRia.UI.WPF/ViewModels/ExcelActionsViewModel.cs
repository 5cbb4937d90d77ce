/*
 * Holds the bindable state of a running report: a status text, a start-time string, an in-progress
 * flag, a cancel command and a selections view model. Each property setter raises change
 * notification so that bound views refresh.
 */
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels.Selections;
using GongSolutions.Wpf.DragDrop;
using System;


namespace QuasaRia.UI.WPF.ViewModels
{
	public class ExcelActionsViewModel : QuasaRiaViewModel
	{
		private String reportStatus = String.Empty;
		public String ReportStatus
		{
			get { return reportStatus; }
			set
			{
				if (reportStatus != value)
				{
					reportStatus = value;
					RaisePropertyChanged<String>(() => ReportStatus);
				}
			}
		}

		private Boolean reportInProgress;
		public Boolean ReportInProgress
		{
			get { return reportInProgress; }
			set
			{
				// Unlike the string setters, this one raises notification even when the value is
				// unchanged.
				reportInProgress = value;
				RaisePropertyChanged<Boolean>(() => ReportInProgress);
			}
		}

		public RelayCommand CancelRunningReportCommand { get; set; }

		private String reportStartTime;
		public String ReportStartTime
		{
			get { return reportStartTime; }
			set
			{
				if (reportStartTime != value)
				{
					reportStartTime = value;
					RaisePropertyChanged<String>(() => ReportStartTime);
				}
			}
		}

		public SelectionsViewModel SelectionsViewModel { get; set; }
	}
}
