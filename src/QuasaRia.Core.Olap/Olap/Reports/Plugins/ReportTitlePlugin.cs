/*
 * Holds a report title that is produced by evaluating a macro expression against the report,
 * together with a title format and an enabled flag. The evaluated title is cached in
 * currentReportTitle. The cache is refreshed when Macro is set and after each report run, and
 * cleared when an external token handler is added. CurrentReportTitle re-evaluates lazily when the
 * cache is empty. Only macro, enabled and format are serialized. Initialize subscribes to the
 * report's after-run event once, and ResetNonPersistables calls it again with the report from its
 * arguments.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Reports.Formatting.Title;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Olap.Reports.Title;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Reports.EventArgs;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Reports.Plugins;
using QuasaRia.Core.Security;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Serialization.Reports;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace QuasaRia.Core.Olap.Reports.Plugins
{
	[JsonObject(MemberSerialization.OptIn)]
	[PluginPriority(PluginPriorityValue)]
	public class ReportTitlePlugin : OlapPlugin
	{
		private const double PluginPriorityValue = 100.0;

		#region Macro

		public string Macro
		{
			get
			{
				return macro;
			}
			set
			{
				macro = value;
				// Setting the macro evaluates it at once, so any exception that is not suppressed
				// surfaces from the setter, unlike the getter below.
				UpdateCurrentReportTitle();
			}
		}

		#endregion

		#region Enabled

		public bool Enabled
		{
			get
			{
				return enabled;
			}
			set
			{
				enabled = value;
			}
		}

		#endregion
		
		
		#region Format
		
		[JsonProperty]
		private TitleFormat format;

		#endregion
		
		private bool initialized;

		public TitleFormat Format
		{
			get
			{
				return format;
			}
			set
			{
				format = value;
			}
		}
	
		#region CurrentReportTitle

		public string CurrentReportTitle
		{
			get
			{
				try
				{
					// Evaluates only when nothing is cached and a macro exists. Any exception is
					// swallowed, and the cached value, usually empty, is returned.
					if (currentReportTitle == string.Empty && macro != string.Empty)
					{
						currentReportTitle = ProcessReportMacro(macro);
					}
				}
				catch (Exception)
				{
				}
				return currentReportTitle;
			}
		}

		#endregion
		
		#region HasTitle
		
		public bool HasTitle
		{
			get
			{
				// False when the plugin is disabled or when the macro evaluates to an empty title.
				return Enabled && !string.IsNullOrEmpty(CurrentReportTitle);
			}
		}
		
		#endregion
		
		#region Macro

		[JsonProperty]
		private string macro = "";

		#endregion
		
		#region Enabled Member
		
		/// <summary>
		/// Always written, even when false. If a false value were omitted, loading would leave the
		/// initializer's true in place.
		/// </summary>
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
		private bool enabled = true;
		
		#endregion

		private string currentReportTitle = ""; // This member is thrown away on purpose on serialization; it exists for optimization purposes only.
		/// <summary>
		/// Not serialized. These handlers are copied into every TitleEvaluator that
		/// ProcessReportMacro creates, and a second add for the same token replaces the first.
		/// </summary>
		private Dictionary<TitleToken, Func<object>> externalTokenHandlers = new Dictionary<TitleToken, Func<object>>();
	

		/// <summary>
		/// Creates a new ReportTitlePlugin for the given report with the given user.
		/// </summary>
		/// <param name="report">the report the plugin will be added to</param>
		/// <param name="securityInfo"></param>
		public ReportTitlePlugin(OlapReport report, ISecurityInfo securityInfo)
			: base(report, securityInfo)
		{
			Initialize(report, securityInfo);
			// The default format is applied only to newly built plugins; deserialized ones take
			// the format stored in the JSON.
			format = GetDefaultFormat();
		}

		/// <summary>
		/// Constructor for deserialization.
		/// </summary>
		public ReportTitlePlugin()
		{
			// Empty constructor needed for deserialization.
		}

		#region Add/Remove Functions

		public override void Initialize(Report report, ISecurityInfo securityInfo)
		{
			// base.Initialize runs on every call, while the event subscription below happens only
			// the first time.
			base.Initialize(report, securityInfo); 
			
			if (!initialized)
			{
				OlapReport.AfterReportRun += OnAfterReportRun;

				initialized = true;
			}
		}

		public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
		{
			base.ResetNonPersistables(args);
 
			// The cast requires OLAP-specific reset arguments; other argument types throw
			// InvalidCastException.
			OlapReport report = ((OlapResetNonPersistablesEventArgs) args).Report;
			Initialize(report, args.SecurityInfo);
			
			return true;
		}

		public void AddExternalTokenHandler(TitleToken key, Func<object> value)
		{
			// Note that this is actually throw-away by design; the external token handlers exist for optimization purposes.
			externalTokenHandlers[key] = value;
			// Clearing the cache makes the next read of CurrentReportTitle re-evaluate the macro
			// with the new handler.
			currentReportTitle = string.Empty;
		}

		public override void Dispose()
		{
			if (!disposed)
			{
				Report.AfterReportRun -= OnAfterReportRun;
				OlapReport.AfterReportRun -= OnAfterReportRun;

				base.Dispose();
			}
		}

		#endregion

		#region Update and Process Methods

		public string ProcessReportMacro(string expression, bool suppressDslExceptions = true)
		{
			// A new evaluator is built for each call, so handlers registered later are always
			// seen.
			var titleEvaluator = new TitleEvaluator(OlapReport);
			externalTokenHandlers.Keys.ForEach(k => titleEvaluator.AddExternalTokenHandler(k, externalTokenHandlers[k]));
			// Suppress dsl exceptions by default for backward compatibility (e.g. invalid labels throw actual exceptions)
			return titleEvaluator.ProcessExpression(expression, suppressDslExceptions);
		}

		public static TitleFormat GetDefaultFormat()
		{
			// Default title style: centered, 16-point font, single accounting underline.
			return new TitleFormat()
			{
				FormatStyle =
				{
					HorizontalAlignment = Formatting.Alignment.HorizontalAlignment.Center,
					Font =
					{
						FontSize = 16,
						UnderlineType = Formatting.Fonts.UnderlineType.SingleAccounting
					}
				}
			};
		}

		private void UpdateCurrentReportTitle()
		{
			currentReportTitle = ProcessReportMacro(macro);
		}

		#endregion

		#region Event Handler

		private void OnAfterReportRun(object sender, AfterReportRunEventArgs e)
		{
			// Re-evaluating after each run keeps the title in step with the new report state.
			UpdateCurrentReportTitle();
		}

		#endregion


	}
}
