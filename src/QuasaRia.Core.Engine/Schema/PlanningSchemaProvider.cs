/*
 * Extends the schema provider with planning scenarios loaded from the settings provider, plus a
 * built-in "ERP" scenario, all keyed by scenario code. The scenario map decides which cubes count
 * as planning cubes. It also decides which scenario-dimension members a cube may see. The map is
 * reloaded when the catalog's scenario members stop matching it, and callers can edit it directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Elements.Dimensions.Planning;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Planning;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Olap.Schema.EventArgs;
using QuasaRia.Core.Olap.Selections;

namespace QuasaRia.Core.Engine.Schema
{
	public class PlanningSchemaProvider : SchemaProvider, IPlanningSchemaProvider
	{
		private Dictionary<string, PlanningScenario> planningScenarios;
		private readonly IPlanningSettingsProvider planningSettingsProvider;

		public override bool IsPlanningSchemaProvider => true;

		public IEnumerable<PlanningScenario> PlanningScenarios
		{
			get { return planningScenarios.Values; }
		}

		public PlanningSchemaProvider(ICatalogProvider catalogProvider, IDataProvider dataProvider, string connectionName, IPlanningSettingsProvider planningSettingsProvider)
			: base(catalogProvider, dataProvider, connectionName)
		{
			Contract.RequiresNotNull(planningSettingsProvider, nameof(planningSettingsProvider));
			this.planningSettingsProvider = planningSettingsProvider;
			// Loading here means the scenario map is populated as soon as construction finishes.
			LoadPlanningScenarios();
		}

		public override bool IsActive(SchemaInterceptorEventArgs args)
		{
			bool isActive = false;
			// Only event arguments that carry a non-empty cube name can activate the provider.
			if (args is IHasCubeUniqueName withCube && !string.IsNullOrEmpty(withCube.CubeUniqueName))
			{
				isActive = IsActive(withCube.CubeUniqueName);
			}
			return isActive;
		}

		public bool IsActive(string cubeUniqueName)
		{
			Contract.RequiresNotNullOrEmpty(cubeUniqueName, nameof(cubeUniqueName));
			// The built-in ERP scenario has CubeName "ALL", so it activates only a cube with that
			// exact name.
			return planningScenarios.Values.Any(s => s.CubeName == cubeUniqueName);
		}

		public override IEnumerable<Member> GetMembers(GetMembersArgs args)
		{
			var members = base.GetMembers(args);
			if (args.Dimension is PlanningScenarioDimension)
			{
				var dimSel = args.Selections.OfType<SingleDimensionSelection>().FirstOrDefault(s => s.Dimension == args.Dimension);
				// Reconciliation happens only when the scenario dimension is unfiltered. In that
				// case the returned members should list every scenario code.
				if (dimSel == null || dimSel.IsEmpty)
				{
					if (!members.Select(m => m.CodeValue.GetValueAsString()).AreEquivalentRegardlessOfOrder(planningScenarios.Keys))
					{
						LoadPlanningScenarios(); // every entry in Catalog must have corresponding scenario config
					}
				}
				// "ERP" is always allowed, whatever the cube. Other codes survive only if their
				// scenario belongs to the requested cube.
				var validScenarios = new HashSet<string>(planningScenarios.Values.Where(s => s.CubeName == args.CubeUniqueName).Select(s => s.Code)) { "ERP" };
				members = members.Where(m => validScenarios.Contains(m.CodeValue.GetValueAsString()));
			}
			return members;
		}

		public void AddPlanningScenario(PlanningScenario scenario)
		{
			// Add and update share the same indexer assignment, so both insert or replace by code.
			planningScenarios[scenario.Code] = scenario;
		}

		public void UpdatePlanningScenario(PlanningScenario scenario)
		{
			planningScenarios[scenario.Code] = scenario;
		}

		public void DeletePlanningScenario(PlanningScenario scenario)
		{
			// Removing a code that is not present does nothing.
			planningScenarios.Remove(scenario.Code);
		}

		private void LoadPlanningScenarios()
		{
			var scenarios = planningSettingsProvider.RetrievePlanningScenarios().ToList();
			scenarios.Add(CreateErpPlanningScenario());
			// ToDictionary throws on duplicate codes, including a retrieved scenario coded "ERP".
			planningScenarios = scenarios.ToDictionary(x => x.Code);
		}

		private static PlanningScenario CreateErpPlanningScenario()
		{
			return new PlanningScenario
			{
				Code = "ERP",
				Caption = "ERP",
				CubeName = "ALL"
			};
		}

		protected override IEnumerable<Member> GetMetadataLookupMembers(GetMembersArgs args)
		{
			// Metadata lookup members are suppressed entirely for planning schemas.
			return Enumerable.Empty<Member>();
		}
	}
}
