using QuasaRia.Core.Extensions;
using QuasaRia.Core.RepositoryObjects.Users;
using QuasaRia.Excel.AddIn.Models.LinkedFilters;
using Newtonsoft.Json;

namespace QuasaRia.Excel.AddIn.Models
{
	/// <summary>
	/// These are the options saved in the workbook for the application.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class ExcelAddInWorkbookOptions
	{
		/// <summary>
		/// Should the Client Connection Dialog suppress attempting to automatically login
		/// using windows authentication?
		/// </summary>
		[JsonProperty]
		private bool suppressWindowsAuthenticationAutoLogin;

		/// <summary>
		/// Gets or sets whether the Client Connection Dialog should suppress attempting to automatically login
		/// using windows authentication.
		/// </summary>
		public bool SuppressWindowsAuthenticationAutoLogin
		{
			// False when absent from the JSON, so auto-login is attempted by default.
			get { return suppressWindowsAuthenticationAutoLogin; }
			set { suppressWindowsAuthenticationAutoLogin = value; }
		}

		/// <summary>
		/// If true, show the report filters of a workbook with one report on every sheet.
		/// </summary>
		[JsonProperty]
		private bool showFiltersOfSoleReportOnEveryWorksheet;

		/// <summary>
		/// Gets or sets whether the report filters of a workbook with one report on every sheet should be shown.
		/// </summary>
		public bool ShowFiltersOfSoleReportOnEveryWorksheet
		{
			get
			{
				return showFiltersOfSoleReportOnEveryWorksheet;
			}
			set
			{
				showFiltersOfSoleReportOnEveryWorksheet = value;
			}
		}

		/// <summary>
		/// Should we show the submission preview before submitting data?
		/// </summary>
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
		private bool showPreviewBeforeSubmission = true;

		/// <summary>
		/// Gets or sets whether the submission preview window should be shown before submitting data.
		/// </summary>
		public bool ShowPreviewBeforeSubmission
		{
			get { return showPreviewBeforeSubmission; }
			set { showPreviewBeforeSubmission = value; }
		}

		/// <summary>
		/// Written into the workbook JSON with the other options, encrypted.
		/// </summary>
		[JsonProperty]
		private string encryptedPlanningProtectionPassword;

		/// <summary>
		/// Reads the plain password that workbooks saved before held.
		/// </summary>
		[JsonProperty("planningProtectionPassword")]
		private string PlainPlanningProtectionPassword { set { PlanningProtectionPassword = value; } }

		public string PlanningProtectionPassword
		{
			get { return encryptedPlanningProtectionPassword?.Decrypt(Phrases.Stuff); }
			set { encryptedPlanningProtectionPassword = value?.Encrypt(Phrases.Stuff); }
		}
	}
}
