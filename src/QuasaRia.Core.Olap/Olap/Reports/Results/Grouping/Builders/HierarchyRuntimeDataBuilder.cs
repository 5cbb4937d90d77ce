using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Results;
using System;

namespace QuasaRia.Core.Olap.Reports.Results.Grouping.Builders
{
	/// <summary>
	/// Base class for builders of HierarchyRuntimeData objects
	/// </summary>
	public abstract class HierarchyRuntimeDataBuilder
	{
		/// <summary>
		/// The Hierarchy to which this builder applies
		/// </summary>
		private Hierarchy hierarchy;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="hierarchy"></param>
		public HierarchyRuntimeDataBuilder(Hierarchy hierarchy)
		{
			Contract.RequiresNotNull(hierarchy, "hierarchy");
			this.hierarchy = hierarchy;
		}

		/// <summary>
		/// Builds a HierarchyRuntimeDataCollection from the specified OlapQueryResult
		/// </summary>
		/// <param name="olapQueryResult">The query result containing the grid the export will be outputing</param>
		/// <param name="reportSpec">The report spec which generated the OlapQueryResult</param>
		/// <param name="lastReportRunHierarchyDataCollection">The last report hierarchy data collection, for preserving expand/collapse state</param>
		/// <returns>HierarchyRuntimeDataCollection where each HierarchyRuntimeData contained in it is associated with a location on the OlapQueryresult grid</returns>
		public HierarchyRuntimeDataCollection Build(OlapQueryResult olapQueryResult, OlapReportSpec reportSpec, HierarchyRuntimeDataCollection lastReportRunHierarchyDataCollection)
		{
			// Without a previous run, an empty collection is used, so every group falls back to
			// the default expansion.
			if (lastReportRunHierarchyDataCollection == null)
			{
				lastReportRunHierarchyDataCollection = new HierarchyRuntimeDataCollection();
			}

			HierarchyRuntimeDataCollection result = new HierarchyRuntimeDataCollection();

			this.BuildGroups(result, olapQueryResult, reportSpec, lastReportRunHierarchyDataCollection);

			return result;
		}

		/// <summary>
		/// Factory method to create HierarchyRuntimeDataBuilder objects
		/// </summary>
		/// <param name="hierarchy">The hierarchy for which to create a runtime data builder</param>
		/// <param name="schema">Provides olap schema metadata</param>
		/// <param name="cubeName">The name of the cube associated with the hierarchy</param>
		/// <returns>a concrete instance of a HierarchyRuntimeDataBuilder object</returns>
		/// <exception cref="System.NotImplementedException">thrown when the hierarchy type specified is unknown to the factory method</exception>
		public static HierarchyRuntimeDataBuilder Create(Hierarchy hierarchy, ISchemaProvider schema, string cubeName)
		{
			Contract.RequiresNotNull(hierarchy, "hierarchy");

			// Subtotal is tested before parent-child; a hierarchy of any other type throws.
			var subtotalHierarchy = hierarchy as SubtotalHierarchy;
			if (subtotalHierarchy != null)
			{
				return new SubtotalHierarchyRuntimeDataBuilder(subtotalHierarchy);
			}

			var pointyHierarchy = hierarchy as ParentChildHierarchy;
			if (pointyHierarchy != null)
			{
				return new ParentChildHierarchyRuntimeDataBuilder(pointyHierarchy, schema, cubeName);
			}

			throw new NotImplementedException("Unknown hierarchy type: " + hierarchy.GetType().FullName);
		}

		/// <summary>
		/// Builds all the hierarchy groups
		/// </summary>
		/// <param name="result">Collection to hold the runtime data</param>
		/// <param name="olapQueryResult">The result of the query from which the runtime data is built</param>
		/// <param name="reportSpec">The report specification from which the results were generated</param>
		/// <param name="lastReportRunHierarchyDataCollection">The data collection containing the state of the runtime data from the last report run</param>
		protected abstract void BuildGroups(HierarchyRuntimeDataCollection result, OlapQueryResult olapQueryResult, OlapReportSpec reportSpec, HierarchyRuntimeDataCollection lastReportRunHierarchyDataCollection);

		/// <summary>
		/// Sets the expansion state of a hierarchy group from recorded data in the last report run.
		/// </summary>
		/// <param name="group">The group to initialize</param>
		/// <param name="lastResultGroups">
		/// The groups in the last run of the report
		/// </param>
		/// <param name="defaultExpandCollapseBehavior">
		/// The default expand/collapse behavior to be used if the group was not found in the last report run
		/// </param>
		protected void SetExpansionFromLastReportRun(HierarchyRuntimeData group, HierarchyRuntimeDataCollection lastResultGroups, DefaultExpandCollapseBehavior defaultExpandCollapseBehavior)
		{
			// The default behavior applies only when no previous-run group has an equal key.
			bool defaultExpansion = true;
			if (lastResultGroups != null)
			{
				HierarchyRuntimeData lastRunGroup = lastResultGroups.Get(group.Key);

				if (lastRunGroup != null)
				{
					// An equal key carries over the expanded state the user chose in the last run.
					group.Expanded = lastRunGroup.Expanded;
					defaultExpansion = false;
				}
			}

			if (defaultExpansion)
			{
				group.Expanded = defaultExpandCollapseBehavior == DefaultExpandCollapseBehavior.Expanded;
			}
		}
	}
}
