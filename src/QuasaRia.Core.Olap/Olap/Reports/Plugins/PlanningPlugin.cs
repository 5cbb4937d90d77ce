/*
 * Lets a report take in planning data when IsEnabled is set. While enabled, every member and
 * dimension lookup on the report schema is told to include planning schemas, and a missing
 * planning-scenario dimension is fetched from the first active connection that has a planning
 * provider. Before a run, the report spec's data source mode is set from the flag and the scenario
 * choice is checked. After a run, the planning cells the user's groups may edit are attached to
 * the result. Initialize hooks the schema interceptors and report events once, and Dispose unhooks
 * the same set. Only isEnabled is serialized, and the plugin is stored only while enabled.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Planning;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Connections;
using QuasaRia.Core.Olap.Elements.Members.Scoped;
using QuasaRia.Core.Olap.Exceptions;
using QuasaRia.Core.Olap.Planning;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Olap.Schema.EventArgs;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Reports.EventArgs;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Reports.Plugins;
using QuasaRia.Core.Security;
using QuasaRia.Core.Security.SecurityInfo;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Olap.Reports.Plugins
{
	[JsonObject(MemberSerialization.OptIn)]
	[PluginPriority(PluginPriorityValue)]
	public class PlanningPlugin : OlapPlugin
	{
		private const double PluginPriorityValue = 10.0;

		/// <summary>
		/// Initialize can be reached more than once; this flag keeps the handlers from being
		/// subscribed twice, which would run each of them twice.
		/// </summary>
		private bool initialized;

		[JsonProperty]
		private bool isEnabled;

		public bool IsEnabled
		{
			get
			{
				return isEnabled;
			}
			set
			{
				isEnabled = value;
			}
		}

		/// <summary>
		/// Creates a new PlanningPlugin for the given report with the given user.
		/// </summary>
		/// <param name="report">the report the plugin will be added to</param>
		/// <param name="securityInfo"></param>
		public PlanningPlugin(OlapReport report, ISecurityInfo securityInfo)
			: base(report, securityInfo)
		{
			// Only this constructor initializes. A plugin made with the parameterless constructor
			// has no handlers until Initialize is called with a report.
			Initialize(report, securityInfo);
		}

		/// <summary>
		/// Constructor for deserialization.
		/// </summary>
		public PlanningPlugin()
		{
			// Empty constructor needed for deserialization.
		}
		
		public override void Initialize(Report report, ISecurityInfo securityInfo)
		{
			if (!initialized)
			{
				base.Initialize(report, securityInfo);

				SchemaInterceptor schemaInterceptor = OlapReport.Schema;
				schemaInterceptor.BeforeGetMember.Add(OnBeforeGetMember);
				schemaInterceptor.BeforeGetMemberByCode.Add(OnBeforeGetMemberByCode);
				schemaInterceptor.BeforeGetMembers.Add(OnBeforeGetMembers);
				schemaInterceptor.BeforeGetDimension.Add(OnBeforeGetDimension);
				schemaInterceptor.BeforeGetDimensions.Add(OnBeforeGetDimensions);
				schemaInterceptor.AfterGetDimension.Add(OnAfterGetDimension);

				OlapReport.BeforeReportRun += OnBeforeReportRun;
				OlapReport.AfterReportRun += OnAfterReportRun;

				initialized = true;
			}
		}

		/// <summary>
		/// A disabled plugin is left out of the serialized report entirely, so loading such a
		/// report yields no planning plugin.
		/// </summary>
		public override bool IncludeInSerialization()
		{
			return IsEnabled;
		}

		public IEnumerable<PlanningScenario> PlanningScenarios()
		{
			// Uses the first data provider that has a planning provider. If there is none, or its
			// schema is not an IPlanningSchemaProvider, the null chain produces null and an empty
			// sequence is returned.
			IPlanningSchemaProvider schemaInfo = OlapReport.DataProviderCollection.GetAll().FirstOrDefault(dp => dp.PlanningDataProvider != null)?.PlanningDataProvider.Schema as IPlanningSchemaProvider;
			// The scenario coded "ERP" is excluded from the list offered to callers.
			var planningScenarios = schemaInfo?.PlanningScenarios.Where(s => s.Code != "ERP").ToList();
			return planningScenarios ?? Enumerable.Empty<PlanningScenario>();
		}

		public override void Dispose()
		{
			if (!disposed)
			{
				SchemaInterceptor schemaInterceptor = OlapReport.Schema;
				schemaInterceptor.BeforeGetMember.Remove(OnBeforeGetMember);
				schemaInterceptor.BeforeGetMemberByCode.Remove(OnBeforeGetMemberByCode);
				schemaInterceptor.BeforeGetMembers.Remove(OnBeforeGetMembers);
				schemaInterceptor.BeforeGetDimension.Remove(OnBeforeGetDimension);
				schemaInterceptor.BeforeGetDimensions.Remove(OnBeforeGetDimensions);
				schemaInterceptor.AfterGetDimension.Remove(OnAfterGetDimension);

				OlapReport.BeforeReportRun -= OnBeforeReportRun;
				OlapReport.AfterReportRun -= OnAfterReportRun;

				base.Dispose();
			}
		}

		/// <summary>
		/// These before-handlers read IsEnabled on every lookup, so switching the flag takes effect
		/// on the next query without re-subscribing.
		/// </summary>
		private void OnBeforeGetDimensions(object arg1, GetDimensionsEventArgs args)
		{
			args.IncludePlanningSchemas = IsEnabled;
		}

		private void OnBeforeGetDimension(object arg1, GetDimensionEventArgs args)
		{
			args.IncludePlanningSchemas = IsEnabled;
		}

		private void OnBeforeGetMembers(object sender, GetMembersEventArgs args)
		{
			args.IncludePlanningSchemas = IsEnabled;
		}

		private void OnBeforeGetMemberByCode(object sender, GetMemberByCodeEventArgs args)
		{
			args.IncludePlanningSchemas = IsEnabled;
		}

		private void OnBeforeGetMember(object sender, GetMemberEventArgs args)
		{
			args.IncludePlanningSchemas = IsEnabled;
		}

		private void OnAfterGetDimension(object sender, GetDimensionEventArgs args)
		{
			// Acts only when the normal lookup found nothing for the planning-scenario dimension's
			// unique name; a result found elsewhere is never replaced.
			if (IsEnabled && args.Result == null && args.DimensionUniqueName == NameUtils.ToUniqueName("FCPlanningScenario"))
			{
				IEnumerable<ConnectionMember> connections = OlapReport.ConnectionDimension.ActiveMembers(OlapReport.Selections.ConnectionSelection());
				IDataProviderCollection dataproviders = IoC.IocContainer.Instance.Get<IDataProviderCollection>();
				// Picks the first active connection whose provider offers planning; if none does,
				// Result stays null.
				IDataProvider planningDataProvider = connections.Select(m => dataproviders.Get(m)).FirstOrDefault(dp => dp.PlanningDataProvider != null);

				if (planningDataProvider != null)
				{
					args.Result = planningDataProvider.PlanningDataProvider.Schema.GetDimension(args.DimensionUniqueName);
				}
			}
		}

		private void OnBeforeReportRun(object sender, BeforeReportRunEventArgs args)
		{
			// The cast assumes an OLAP report spec; any other spec type throws
			// InvalidCastException here.
			OlapReportSpec reportSpec = (OlapReportSpec) args.ReportSpec;
			reportSpec.DataSourceInclusionMode = IsEnabled
				? OlapReportSpec.InclusionMode.ErpAndPlanning
				: OlapReportSpec.InclusionMode.ErpOnly;

			// With the scenario dimension on the grid, each scenario gets its own cells, so no
			// selection check is needed.
			bool scenarioDimensionInGrid = reportSpec.DimensionsInGrid.Any(d => d is PlanningScenarioDimension);
			SingleDimensionSelection scenarioDimensionSelection =
				reportSpec.Selections.OfType<SingleDimensionSelection>().FirstOrDefault(s => s.Dimensions.Any(d => d is PlanningScenarioDimension));

			// Validate that the report has exactly one scenario (either on the grids OR in the selection)
			if (IsEnabled && !scenarioDimensionInGrid)
			{
				// Otherwise exactly one concrete, non-negated scenario must be selected. For
				// example, selecting two scenarios gives a count of 2 and throws, and a negated
				// single selection throws as well.
				if (scenarioDimensionSelection == null || scenarioDimensionSelection.SelectedMembers.Count() != 1 ||
				    scenarioDimensionSelection.SelectedMembers.Any(m => m is ScopedMember) || scenarioDimensionSelection.Negate)
				{
					throw new MissingPlanningScenarioDimensionException();
				}
			}
		}

		private void OnAfterReportRun(object sender, AfterReportRunEventArgs e)
		{
			if (IsEnabled)
			{
				OlapQueryResult olapQueryResult = (OlapQueryResult) e.QueryResult;

				// Planning cells are found for the user's own id plus all their group ids, so
				// rights granted either to the user directly or through a group count.
				List<Guid> groupIdsForUser = new List<Guid>();
				groupIdsForUser.AddRange(AuthenticationHelper.AllQuasaRiaGroups(securityInfo.ClaimsPrincipal));
				groupIdsForUser.Add(AuthenticationHelper.GetUserId(securityInfo.ClaimsPrincipal));

				olapQueryResult.PlanningCells = PlanningValidityHelper.FindPlanningCells(OlapReport, olapQueryResult, groupIdsForUser);
			}
		}
	}
}
