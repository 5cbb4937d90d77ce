/*
 * Builds the query for a measure group that relates to other measure groups and dimensions, as one
 * node in a tree joined by ParentQuerySpec and ChildQuerySpecs. ExtractRequirementsFromSpec must
 * run before AddToQuery. It gathers the needed dimensions, loads dimension links, records where
 * clauses and then recurses into child measure group specs, all sharing one joinedDimensions list.
 * AddToQuery first climbs to the root parent, then adds select columns, filters, joins and
 * aggregated measure columns for this table. Child measure groups that filter are added as
 * distinct subselects, inner-joined back to this spec's table under a temporary alias. Join and
 * link work is handed to QuerySpecHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Relationships;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria;
using QuasaRia.Core.Catalog.SerializedObjects.Measures;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Relatable;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Standalone;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs.Dimensions;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs.Helpers;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySpecs.Dimensions;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Joins;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using QuasaRia.Core.Engine.Schema;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;


namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs.MeasureGroups.Relatable
{
	/// <summary>
	/// A node in the query spec tree; subclasses supply how where clauses are pushed down and how
	/// attribute dimensions are resolved per table.
	/// </summary>
	internal abstract class RelatableMeasureGroupQuerySpec : MeasureGroupQuerySpec, IRelatableQuerySpec
	{
		/// <summary>
		/// Holds both dimension query specs and child measure group specs; DatabaseColumn searches
		/// them in list order, so order decides which child answers first.
		/// </summary>
		public UniqueList<IRelatableQuerySpec> ChildQuerySpecs { get; } = new UniqueList<IRelatableQuerySpec>();

		public RelatableMeasureGroup RelatableMeasureGroup { get; private set; }
		public object QueerySpecHelper { get; private set; }
		public Relationship RelationshipToParent { get; set; }

		public abstract bool PushWhereClause(string tableName, string columnName, SingleDimensionSelection selection);

		public abstract AttributeDimension AttributeDimension(string tableName, string parentDimensionAttributeName);

		public RelatableMeasureGroupQuerySpec(RelatableMeasureGroup measureGroup,
			IEnumerable<Measure> measures,
			MeasuresDimension dimension,
			OlapReportSpec reportSpec,
			SchemaProvider schema,
			QuerySyntaxFactory querySyntaxFactory)
			: base(measureGroup, measures, dimension, reportSpec, schema, querySyntaxFactory)
		{
			// Kept in its relatable type so FilterCriteria and other relatable members can be read
			// without casting.
			RelatableMeasureGroup = measureGroup;
		}

		public virtual void RegisterChildQuerySpec(IRelatableQuerySpec childQuerySpec, Relationship relationshipToChild,
			ICatalogProvider catalogProvider)
		{
			QuerySpecHelper.RegisterChildQuerySpec(this, childQuerySpec, relationshipToChild, catalogProvider);
		}

		public override void AddJoin(SelectQuery result, QueryProperties properties)
		{
			QuerySpecHelper.AddJoin(result, this);
		}

		/// <summary>
		/// The root spec, which has no parent, never adds a join; a child joins only when it or any
		/// descendant contributes measures, select columns or where clauses.
		/// </summary>
		public virtual bool ShouldAddJoin
		{
			get
			{
				bool shouldAddJoin = ParentQuerySpec != null;
				if (shouldAddJoin)
				{
					shouldAddJoin = HasMeasures ||
									HasSelectColumns ||
									HasWhereClause ||
									ChildrenHaveSelectColumns ||
									ChildrenHaveWhereClause ||
									ChildrenHaveMeasures;
				}
				return shouldAddJoin;
			}
		}

		public override bool ShouldRunQuery
		{
			get
			{
				// one annoying thing is, if members are omitted due to bulk security issues without the measure being shown in the report
				// the sql query will still run and will have a blank transactional cte, which prevents the "hide rows without values" from working
				// so we check that even if the report has no measures we do not also have a query spec that is not a measure query spec, which indicates we will have at least one value shows somewhere in the report
				var shouldRunQuery = HasMeasures;
				// With no measures, the query still runs for detail columns, but only when no
				// child measure group query will run to supply values; for example, select columns
				// plus one running child gives false.
				if (!shouldRunQuery)
				{
					shouldRunQuery = HasSelectColumns && !ChildQuerySpecs.OfType<MeasureGroupQuerySpec>().Any(mg => mg.ShouldRunQuery);
				}

				return shouldRunQuery;
			}
		}

		public bool ChildrenHaveMeasures
		{
			get
			{
				// Direct children are checked first; the second pass recurses only into relatable
				// measure group children, so measures anywhere down the tree count.
				var hasMeasures = ChildQuerySpecs.OfType<MeasureGroupQuerySpec>().Any(c => c.HasMeasures);
				if (!hasMeasures)
				{
					hasMeasures = ChildQuerySpecs.OfType<RelatableMeasureGroupQuerySpec>().Any(c => c.ChildrenHaveMeasures);
				}
				return hasMeasures;
			}
		}

		public virtual Entity Table { get; protected set; }

		public override bool IsTopLevelQuerySpec
		{
			get { return base.IsTopLevelQuerySpec; }
			set
			{
				base.IsTopLevelQuerySpec = value;
				// Table must already be assigned before this setter runs, because the flag is
				// mirrored onto it.
				Table.MainTableInQuery = value;
			}
		}

		public override string QueryIdentifier => Table.ToString();

		public string CatalogTableName { get; protected set; }

		/// <summary>
		/// The query spec of the parent relatable measure group, if there is one.
		/// </summary>
		public IRelatableQuerySpec ParentQuerySpec { get; set; }

		public override bool ChildrenHaveWhereClause => QuerySpecHelper.ChildrenHaveWhereClause(this);

		/// <summary>
		/// Returns true if this query spec or any of its child query specs have columns specified to be in the select clause.
		/// </summary>
		public virtual bool ChildrenHaveSelectColumns => QuerySpecHelper.ChildrenHaveSelectColumns(this);

		public override void ExtractRequirementsFromSpec(Catalog.SerializedObjects.Cube catalogCube,
			Olap.Reports.Calculations.CalculationDependencies calcDependencies,
			IEnumerable<BucketingDimension> bucketingDimensions)
		{
			// A fresh list is made here, and the overload below passes this same list to every
			// child so dimensions joined anywhere in the tree are shared.
			var joinedDimensions = new UniqueList<Dimension>();
			ExtractRequirementsFromSpec(catalogCube, calcDependencies, bucketingDimensions, joinedDimensions);
		}
		public void ExtractRequirementsFromSpec(Catalog.SerializedObjects.Cube catalogCube,
			Olap.Reports.Calculations.CalculationDependencies calcDependencies,
			IEnumerable<BucketingDimension> bucketingDimensions,
			UniqueList<Dimension> joinedDimensions)
		{
			UniqueList<Dimension> requiredDimensions = new UniqueList<Dimension>();

			// Required dimensions come from column tuples (bare dimensions and the dimensions of
			// members), calculation dependencies and each bucketing dimension's related
			// dimensions.
			var olapTuples = reportSpec.ColumnDefinitions.Select(c => c.Tuple);
			requiredDimensions.AddRange(olapTuples.ElementsOfType<Dimension>());
			requiredDimensions.AddRange(olapTuples.ElementsOfType<Member>().Select(m => m.Dimension));
			requiredDimensions.AddRange(calcDependencies.RequiredDimensions);

			foreach (var bucketingDimension in bucketingDimensions)
			{
				requiredDimensions.AddRange(bucketingDimension.RelatedDimensions);
			}

			// Link criteria columns are updated before select columns and links are worked out,
			// since both read the measure group's filter criteria.
			foreach (var linkCriteria in RelatableMeasureGroup.FilterCriteria)
			{
				QuerySpecHelper.UpdateLinkCriteriaColumns(linkCriteria, this, schema.CatalogProvider);
			}

			AddRelevantDimensionsToSelectColumns(requiredDimensions);

			// load all catalog dimensions for checking links, we will need to consult other tables.  
			// here we just load the ones we could reasonably need.
			var allCatalogDimensions =
				schema.CatalogProvider.AllDimensions(catalogCube).ToUniqueDictionary(c => c.Name,
					StringComparer.InvariantCultureIgnoreCase);

			// Catalog dimensions are keyed by name ignoring case, so link lookups match names
			// regardless of casing.
			QuerySpecHelper.LoadDimensionLinksRecursive(this, RelatableMeasureGroup,
				joinedDimensions, RelatableMeasureGroup, calcDependencies, schema, reportSpec, catalogCube,
				IsSchemaQuery, querySyntaxFactory, allCatalogDimensions);

			// Runs after link loading, because AddWhereClauses reads the DataDimensionQuerySpec
			// children to find tables for tabular security.
			AddWhereClauses();

			// Children are processed after this spec has recorded its own requirements, and
			// receive the shared joinedDimensions list.
			foreach (var childMgQuerySpec in ChildQuerySpecs.OfType<RelatableMeasureGroupQuerySpec>())
			{
				childMgQuerySpec.ExtractRequirementsFromSpec(catalogCube, calcDependencies, bucketingDimensions, joinedDimensions);
			}

			// if they are only bringing in detail columns then we need the complicated query form if there are multiple results per key
			if (HasSelectColumns || ChildrenHaveSelectColumns)
			{
				// When the tree brings only detail columns and this spec will still run, rows
				// carry no measure values, so hiding rows without values is switched off for the
				// whole report.
				if (!HasMeasures && ShouldRunQuery)
				{
					this.reportSpec.HideRowsWithoutValues = false;
				}
			}
		}

		public void SetFromTableRecursive(SelectQuery query)
		{
			// Climbs to the root, so every spec in the tree sets FROM to the root's table rather
			// than its own.
			if (ParentQuerySpec == null)
			{
				query.From(Table);
			}
			else
			{
				((RelatableMeasureGroupQuerySpec)ParentQuerySpec).SetFromTableRecursive(query);
			}
		}

		/// <summary>
		/// Adds this measure group's properties to the cte given.
		/// </summary>
		/// <param name="query">The cte to add to.</param>
		public override void AddToQuery(SelectQuery query, QueryProperties properties)
		{
			// The full form: includes value columns and child filter subselects, with no
			// triggering child to skip.
			AddToQuery(query, properties, true, true, null);
		}

		/// <summary>
		/// Adds this measure group's properties to the cte given.
		/// </summary>
		/// <param name="query">The cte to add to.</param>
		public virtual void AddToQuery(SelectQuery query, QueryProperties properties, bool includeValueColumns = true, bool includeChildMeasureGroupFilters = true, RelatableMeasureGroupQuerySpec childQuerySpecThatTriggeredThis = null)
		{
			// The parent chain is added first, without value columns so parent measures are not
			// aggregated here, and with this spec named as the trigger so the parent does not add
			// it again as a filter subselect.
			if (ParentQuerySpec != null)
			{
				((RelatableMeasureGroupQuerySpec)ParentQuerySpec).AddToQuery(query, properties, false, true, this);
			}

			// The measures dimension is always added before the selected dimensions are copied
			// into the shared properties.
			SelectedDimensions.Add(measuresDimension);
			properties.SelectedDimensions.AddRange(SelectedDimensions);

			// Order here is select columns, stored where clauses, the measure group's own filter
			// criteria, then the join to the parent.
			AddSelectColumns(query, properties);

			AddWhereClauses(query);

			AddFilterCriteria(query);

			AddJoin(query, properties);

			if (includeValueColumns)
			{
				foreach (var measure in measures)
				{
					foreach (var columnSource in measure.Sources)
					{
						// Only sources whose catalog table matches this spec's table are used; a
						// measure with sources in several tables is aggregated by the spec owning
						// each table.
						if (columnSource.CatalogTableName.Equals(CatalogTableName, StringComparison.OrdinalIgnoreCase))
						{
							// The member is matched by the name part of its unique name, ignoring
							// case; measures with no matching member add no column.
							var measureMember = measuresDimension.Members.FirstOrDefault(m => NameUtils.ToName(m.UniqueName).Equals(measure.Name, StringComparison.OrdinalIgnoreCase));
							if (measureMember != null)
							{
								// A source with no column raises RequiredColumnNotFoundException,
								// naming ColumnName or, when that is null, the measure name; the
								// clone, not the source column, is rebound to Table.
								var column = (Column)columnSource.Column?.Clone();
								if (column == null)
								{
									throw new RequiredColumnNotFoundException(schema.SchemaIdentifier, Table.Name, measure.ColumnName ?? measure.Name);
								}
								column.UpdateTable(Table);
								querySyntaxFactory.Columns.AddAggregatedColumnToQuery(query, measure, measureMember, column, measure.Aggregator, properties);
							}
						}
					}
				}
			}

			// Dimension children add their own columns and joins after this spec's measures.
			foreach (var dimensionQuerySpec in ChildQuerySpecs.OfType<DimensionQuerySpec>())
			{
				dimensionQuerySpec.AddToQuery(query, properties);
			}

			if (includeChildMeasureGroupFilters)
			{
				var childMgQuerySpecsWithWhereClauses = ChildQuerySpecs.OfType<RelatableMeasureGroupQuerySpec>()
					.Where(mg => mg.HasWhereClause || mg.ChildrenHaveWhereClause);
				foreach (var childMgQuerySpec in childMgQuerySpecsWithWhereClauses)
				{
					// The child that triggered this call is skipped, because that child adds
					// itself directly to the same query.
					if (childMgQuerySpec != childQuerySpecThatTriggeredThis)
					{
						childMgQuerySpec.AddToMeasureGroupFilterQuery(query, properties);
					}
				}
			}

			// Make sure that we are still using the main table on the cube instead of one of our filter tables in each subselect.
			SetFromTableRecursive(query);
		}

		/// <summary>
		/// Only Inner and Left relationships produce a filter subselect; Right throws, and any
		/// other join type adds nothing.
		/// </summary>
		public virtual void AddToMeasureGroupFilterQuery(SelectQuery query, QueryProperties properties)
		{
			if (RelationshipToParent.JoinType == JoinType.Inner || RelationshipToParent.JoinType == JoinType.Left)
			{
				// Caller must only invoke this when this spec or a descendant has where clauses.
				Contract.Requires<InvalidOperationException>(HasWhereClause || ChildrenHaveWhereClause, "There is no use in adding a subselect if there is nothing to filter.");

				// The alias is changed for the subselect, so an alias Sales becomes Sales_Filter,
				// and the finally block restores it even when building fails.
				var originalTableAlias = Table.Alias;

				try
				{
					Table.Alias = originalTableAlias + "_Filter";

					var subSelect = query.QuerySyntaxFactory.SelectQuery();
					subSelect.Distinct();

					// The subselect counts label columns on its own copy; the totals are copied
					// back to the outer properties after it is built.
					var subSelectProperties = (QueryProperties)properties.Clone();

					// Each equality link on this table's side is selected, so the outer join can
					// match on it; each one adds a label column.
					foreach (var columnsEqual in RelationshipToParent.LinkCriteria.OfType<ColumnsEqual>())
					{
						if (columnsEqual.RightTableName == CatalogTableName)
						{
							subSelect.Select(columnsEqual.RightDatabaseColumn, columnsEqual.RightDatabaseColumn.ColumnName);
							subSelectProperties.LabelColumnCount++;
						}
					}

					// Each constant-value link on this table becomes a selected column plus an IN
					// filter on that single value, wrapped in Not for the not-equal form.
					foreach (var columnValue in RelationshipToParent.LinkCriteria.OfType<ColumnValue>())
					{
						if (columnValue.TableName == CatalogTableName)
						{
							var attributeDimension =
								(ColumnAttributeDimension)
								measuresDimension.Attribute(MeasureGroup.Name, columnValue.Column);
							schema.CatalogProvider.GetCatalogAttribute(reportSpec.CubeUniqueName, attributeDimension);
							var attributeMember = attributeDimension.CreateMember(new Data.Variant(columnValue.Value));
							var columnSource = attributeDimension.Sources.FirstOrDefault(s => s.CatalogTableName.Equals(CatalogTableName, StringComparison.OrdinalIgnoreCase));
							// An attribute with no source in this table is a catalog error, not a
							// silent skip.
							if (columnSource == null)
							{
								throw new CatalogValidationException("Cannot find column source for attribute " +
							attributeDimension.UniqueName + " in table '" +
							CatalogTableName + "'");
							}
							var column = (Column)columnSource.Column.Clone();
							column.UpdateTable(Table);
							subSelect.Select(column, column.ColumnName);
							subSelectProperties.LabelColumnCount++;

							IWhereClause whereClause = querySyntaxFactory.Where.OnMultipleValues(column, WhereOperator.In, new[] { attributeMember });

							if (columnValue is ColumnValueNotEqualTo)
							{
								whereClause = querySyntaxFactory.Where.Not(whereClause);
							}

							subSelect.Where(whereClause);
						}
					}

					// Filtering grandchildren nest their own subselects inside this subselect, so
					// filters apply level by level down the tree.
					var childMgQuerySpecWithWhereClauses = ChildQuerySpecs.OfType<RelatableMeasureGroupQuerySpec>().Where(s => s.HasWhereClause || s.ChildrenHaveWhereClause);
					foreach (var childMgQuerySpec in childMgQuerySpecWithWhereClauses)
					{
						childMgQuerySpec.AddToMeasureGroupFilterQuery(subSelect, subSelectProperties);
					}

					var childDimensionQuerySpecsWithWhereClauses =
						ChildQuerySpecs.OfType<DimensionQuerySpec>()
							.Where(
								s =>
									s.HasWhereClause ||
									s.ChildrenHaveWhereClause);
					foreach (var childDimensionQuerySpec in childDimensionQuerySpecsWithWhereClauses)
					{
						childDimensionQuerySpec.AddToMeasureGroupFilterQuery(subSelect, subSelectProperties);
					}

					// This spec's stored where clauses filter inside the subselect, not in the
					// outer query.
					whereClauses.ForEach(w => subSelect.Where(w));
					subSelect.From(Table);
					properties.LabelColumnCount = subSelectProperties.LabelColumnCount;
					properties.ValueColumnCount = subSelectProperties.ValueColumnCount;

					// The subselect is inner-joined on the relationship's link criteria, so only
					// outer rows that match a filtered row survive.
					var subQueryJoin = querySyntaxFactory.Joins.SubQueryJoin();
					subQueryJoin.JoinType = JoinType.Inner;
					subQueryJoin.To = Table;
					subQueryJoin.SubQuery = subSelect;
					foreach (var linkCriteria in RelationshipToParent.LinkCriteria)
					{
						QuerySpecHelper.JoinCriteria(linkCriteria, subQueryJoin, querySyntaxFactory);
					}

					query.Join(subQueryJoin);

					// Subclasses can add joins for measure groups spread over several tables; the
					// base version does nothing.
					AddMultitableMeasureGroupJoinToMeasureGroupFilterQuery(subSelect, properties);
				}
				finally
				{
					Table.Alias = originalTableAlias;
				}
			}
			else if (RelationshipToParent.JoinType == JoinType.Right)
			{
				throw new NotImplementedException(
					"Right joins are not yet supported between fact tables.  You could swap the order of the tables and use a Left join instead.");
			}
		}


		public override void AddRelevantDimensionsToSelectColumns(IEnumerable<Dimension> dimensions)
		{
			// Only measures attribute dimensions count, and only when relevant to this spec and
			// present in the database.
			foreach (var dimension in dimensions.OfType<MeasuresAttributeDimension>())
			{
				if (IsDimensionRelevant(dimension) && AttributeExistsInDatabase(dimension))
				{
					SelectedDimensions.Add(dimension);
					selectClauseAttributes.Add(dimension);
				}
			}
		}

		/// <summary>
		/// Searches this spec's own table first, then each child in order, depth first; the first
		/// non-null column wins and null means no spec in the subtree has it.
		/// </summary>
		public virtual Column DatabaseColumn(ICatalogProvider catalogProvider, string catalogTableName, string columnName)
		{
			Column column = null;
			if (CatalogTableName.Equals(catalogTableName, StringComparison.OrdinalIgnoreCase))
			{
				column = catalogProvider.DatabaseColumn(catalogTableName, columnName, Table);
			}
			if (column == null)
			{
				for (int i = 0; column == null && i < ChildQuerySpecs.Count; i++)
				{
					column = ChildQuerySpecs[i].DatabaseColumn(catalogProvider, catalogTableName, columnName);
				}
			}

			return column;
		}

		public void AddLookupDimensionRelatedColumnToSelectClause(ColumnAttributeDimension parentAttributeDimension)
		{
			// Adds the attribute to both lists so it is selected and tracked like a required
			// dimension.
			SelectedDimensions.Add(parentAttributeDimension);
			selectClauseAttributes.Add(parentAttributeDimension);
		}

		protected virtual void AddFilterCriteria(SelectQuery query)
		{
			// Each filter criterion of the measure group becomes a where clause on the main query.
			foreach (var linkCriteria in RelatableMeasureGroup.FilterCriteria)
			{
				IWhereClause whereClause = querySyntaxFactory.Where.WhereClauseFromLinkCriteria(linkCriteria);

				query.Where(whereClause);
			}
		}

		protected virtual void AddWhereClauses()
		{

			// Empty selections are ignored; measures attribute dimensions pass only if they belong
			// to this measure group or come from a unioned measure group.
			foreach (var selection in reportSpec.Selections.Where(s => !s.IsEmpty))
			{
				foreach (var dimension in selection.Dimensions)
				{
					if (IsDimensionRelevant(dimension) && VerifyDimensionExists(dimension))
					{
						var include = true;
						var attributeDimension = dimension as MeasuresAttributeDimension;
						if (attributeDimension != null)
						{
							include = attributeDimension.MeasureGroupName == MeasureGroup.Name;

							include = include ||
									schema.CatalogProvider.MeasureGroup(catalogCube,
										attributeDimension.MeasureGroupName) is UnionedMeasureGroup;
						}
						if (include)
						{
							IWhereClause whereClause;
							whereClause = CreateWhereClause(selection, querySyntaxFactory);
							if (whereClause != null)
							{
								whereClauses.Add(whereClause);
							}
						}
					}
				}
			}

			// Security selections spanning more than one dimension are treated as tabular; they
			// are built against the tables used by the data dimension children.
			var tabularDimensionSecuritySelections = reportSpec.DimensionSecuritySelections.Where(s => !s.IsEmpty && s.Dimensions.Count() > 1);
			if (tabularDimensionSecuritySelections.Any())
			{
				var tablesInUse = new List<TableAndCatalogTableName>();
				foreach (var dataDimensionQuerySpec in ChildQuerySpecs.OfType<DataDimensionQuerySpec>())
				{
					dataDimensionQuerySpec.LoadTablesInUse(tablesInUse);
				}

				foreach (var tabularSecuritySelection in tabularDimensionSecuritySelections)
				{
					var whereClause = Engine.DataProviders.Sql.QueryGeneration.SelectionQueryGeneration.ToQuery(tabularSecuritySelection, tablesInUse, querySyntaxFactory);

					// A selection that yields no clause adds nothing.
					if (whereClause != null)
					{
						whereClauses.Add(whereClause);
					}
				}

			}
		}

		protected virtual IWhereClause CreateWhereClause(ISelection selection, QuerySyntaxFactory querySyntaxFactory)
		{
			// Selections are turned into where clauses against this spec's table only.
			var table = new TableAndCatalogTableName(CatalogTableName, Table);

			return Engine.DataProviders.Sql.QueryGeneration.SelectionQueryGeneration.ToQuery(selection,
				new[] { table }, querySyntaxFactory);
		}

		protected ColumnAttributeDimension AttributeForColumnName(string columnName)
		{
			// For measure group Sales and column Amount this gives the measures dimension unique
			// name followed by .[Sales].[Amount]; the result is null if no attribute has that name
			// or it is not a column attribute.
			var uniqueName = measuresDimension.UniqueName + "." + NameUtils.EnsureSquareBrackets(MeasureGroup.Name) +
							 "." + NameUtils.EnsureSquareBrackets(columnName);

			return measuresDimension.AttributeByUniqueName(uniqueName) as ColumnAttributeDimension;
		}

		/// <summary>
		/// Empty hook called once each filter subselect has been joined.
		/// </summary>
		protected virtual void AddMultitableMeasureGroupJoinToMeasureGroupFilterQuery(SelectQuery query,
			QueryProperties properties)
		{

		}
	}
}
