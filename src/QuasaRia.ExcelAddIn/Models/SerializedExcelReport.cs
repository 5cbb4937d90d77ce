using System;
using System.ComponentModel;
using QuasaRia.Core.Reports.Olap.Selections;
using QuasaRia.Core.Security.Claims;
using QuasaRia.Excel.AddIn.SidePanels;
using QuasaRia.Excel.AddIn.ViewModels;
using Newtonsoft.Json;

namespace QuasaRia.Excel.AddIn.Models
{
	/// <summary>
	/// This is what a "saved report" looks like after it has been serialized to JSON.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class SerializedExcelReport
	{
		/// <summary>
		/// Gets or sets the location of the report in the Excel file.
		/// </summary>
		[JsonProperty]
		public ExcelReportLocation Location { get; set; }

		/// <summary>
		/// Stored next to Location so the report's sheet can be named in JSON.
		/// </summary>
		[JsonProperty]
		public string WorksheetName { get; set; }

		/// <summary>
		/// Gets or sets the ID of the report.
		/// </summary>
		[JsonProperty]
		public Guid ReportId { get; set; }

		/// <summary>
		/// Gets or sets the version of the report.
		/// </summary>
		[JsonProperty]
		public int ReportVersion { get; set; }

		/// <summary>
		/// Gets or sets the list of report selections made for the report
		/// </summary>
		[JsonProperty]
		public SelectionCollection Selections { get; set; }

		/// <summary>
		/// Populate makes a missing property load as true, so reports saved without this flag still
		/// run in "run all".
		/// </summary>
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
		[DefaultValue(true)]
		public bool IsIncludedInRunAll { get; set; }

		/// <summary>
		/// Null when the report has no saved planning cells.
		/// </summary>
		[JsonProperty]
		public PlanningData PlanningData { get; set; }

		[JsonProperty]
		private string reportName;

		public string ReportName
		{
			get { return reportName; }
			set { reportName = value; }
		}

		[JsonProperty]
		private ReportControlPaneLocation reportControlPaneLocation;

		public ReportControlPaneLocation ReportControlPaneLocation
		{
			get { return reportControlPaneLocation; }
			set { reportControlPaneLocation = value; }
		}

		/// <summary>
		/// The default task pane size applies only when the JSON omits the field; a stored value overrides it.
		/// </summary>
		[JsonProperty]
		private int reportControlPaneHeight = ExcelReportViewModel.DefaultTaskPaneHeight;

		public int ReportControlPaneHeight
		{
			get { return reportControlPaneHeight; }
			set { reportControlPaneHeight = value; }
		}

		[JsonProperty]
		private int reportControlPaneWidth = ExcelReportViewModel.DefaultTaskPaneWidth;

		public int ReportControlPaneWidth
		{
			get { return reportControlPaneWidth; }
			set { reportControlPaneWidth = value; }
		}

		/// <summary>
		/// Stored under the field name dateLastSavedExcel, so renaming the field changes the JSON
		/// key.
		/// </summary>
		[JsonProperty]
		private DateTime? dateLastSavedExcel;

		public DateTime? DateLastSavedInExcel
		{
			get { return dateLastSavedExcel; }
			set { dateLastSavedExcel = value; }
		}
	}
}
