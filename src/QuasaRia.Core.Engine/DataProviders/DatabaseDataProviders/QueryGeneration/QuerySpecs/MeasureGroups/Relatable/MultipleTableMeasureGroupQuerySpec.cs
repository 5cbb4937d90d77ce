using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria;
using QuasaRia.Core.Catalog.SerializedObjects.Measures;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Relatable;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs.Dimensions;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs.Helpers;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Joins;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using QuasaRia.Core.Engine.DataProviders.Sql.QueryGeneration;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Olap.Elements;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs.MeasureGroups.Relatable
{
	internal class MultipleTableMeasureGroupQuerySpec
		: RelatableMeasureGroupQuerySpec
	{
		protected MultipleTableMeasureGroup multipleTableMeasureGroup;

		#region Construction Methods

		#region Public Constructors

		public MultipleTableMeasureGroupQuerySpec(
			MultipleTableMeasureGroup measureGroup,
			IEnumerable<Measure> measures,
			MeasuresDimension dimension,
			OlapReportSpec reportSpec,
			SchemaProvider schema,
			QuerySyntaxFactory querySyntaxFactory)
			: base(measureGroup, measures, dimension, reportSpec, schema, querySyntaxFactory)
		{
			MeasureGroup = measureGroup;

			foreach (MultipleTableMeasureGroupRelatedTable relatedTable in measureGroup.RelatedTables)
			{
				// Each related table is cloned so that rewriting its link criteria columns for
				// this query spec does not change the measure group held by the catalog.
				MultipleTableMeasureGroupRelatedTable clone = (MultipleTableMeasureGroupRelatedTable)relatedTable.Clone();
				// Keys are lower-cased, so every lookup must lower-case its name too. Two related
				// tables whose names differ only by case share a key, and the later one wins.
				relationshipsByRelatedTableName[relatedTable.RelatedTableName.ToLowerInvariant()] = clone;
			}

			// Link criteria are resolved once every related table is known, so a chained table may be
			// listed before the table it links through.
			foreach (MultipleTableMeasureGroupRelatedTable clone in relationshipsByRelatedTableName.Values)
			{
				foreach (LinkCriteria linkCriteria in clone.Relationship.LinkCriteria)
				{
					QuerySpecHelper.UpdateLinkCriteriaColumns(linkCriteria, this, schema.CatalogProvider);
				}
			}
		}

		#endregion

		#endregion

		#region Properties

		public override MeasureGroup MeasureGroup
		{
			get => multipleTableMeasureGroup;
			protected set
			{
				base.MeasureGroup = value;
				multipleTableMeasureGroup = (MultipleTableMeasureGroup)value;
				// The table is cloned because this spec sets its alias and main-table flag. When
				// no alias is given, spaces are removed from the name, so "Sales Orders" becomes
				// "SalesOrders".
				Table = (Entity)multipleTableMeasureGroup.Table.Clone();
				Table.Alias = multipleTableMeasureGroup.Alias ?? multipleTableMeasureGroup.Name.Replace(" ", string.Empty);
				Table.MainTableInQuery = true;
				CatalogTableName = multipleTableMeasureGroup.TableName;
			}
		}

		public override bool IsTopLevelQuerySpec
		{
			get => base.IsTopLevelQuerySpec;
			set
			{
				base.IsTopLevelQuerySpec = value;
				// The main-table flag on the table always follows the top-level flag, so a spec
				// used as a child no longer marks its table as the main one.
				Table.MainTableInQuery = value;
			}
		}

		protected Dictionary<string, MultipleTableMeasureGroupRelatedTable> relationshipsByRelatedTableName = new Dictionary<string, MultipleTableMeasureGroupRelatedTable>();
		/// <summary>
		/// Since we might push a where clause and indicate that all rows should be filtered out if the rows are invalid (e.g. null
		/// on an inner join), we need to make sure those tables get added in.
		/// </summary>
		protected UniqueList<Entity> tablesRequiredForPushedWhereClauses = new UniqueList<Entity>();

		#endregion

		#region Methods

		#region Public Methods

		internal override IEnumerable<Measure> RelevantMeasures()
		{
			List<Measure> results = new List<Measure>();

			// A measure counts when any of its sources comes from the main table or from a related
			// table.
			foreach (Measure measure in measures)
			{
				foreach (QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns.ColumnSource source in measure.Sources)
				{
					if (source.CatalogTableName.Equals(CatalogTableName, StringComparison.OrdinalIgnoreCase)
						|| relationshipsByRelatedTableName.ContainsKey(source.CatalogTableName.ToLowerInvariant()))
					{
						results.Add(measure);
					}
				}
			}

			return results;
		}

		public override void AddSelectColumns(SelectQuery query, QueryProperties properties)
		{
			foreach (ColumnAttributeDimension attributeDimension in selectClauseAttributes)
			{
				foreach (ColumnSource source in attributeDimension.Sources)
				{
					Entity table = TableForCatalogTableName(source.CatalogTableName);
					if (table != null)
					{
						QuerySpecHelper.AddSelectColumn(query, properties, table, source.CatalogTableName, attributeDimension, IsSchemaQuery, Table);
					}
				}
			}

			if (fakeMeasureInjectionDimension != null)
			{
				foreach (ColumnSource source in fakeMeasureInjectionDimension.Sources)
				{
					Entity table = TableForCatalogTableName(source.CatalogTableName);
					if (table != null)
					{
						QuerySpecHelper.AddFakeMeasureToQuery(fakeMeasureInjectionDimension, table, query);
					}
				}
			}
		}

		public override bool IsDimensionRelevant(Dimension dimension)
		{
			bool result = false;

			MeasuresAttributeDimension measuresAttribute = dimension as MeasuresAttributeDimension;
			if (measuresAttribute != null)
			{
				result = AttributeHasSourceFromTable(measuresAttribute, CatalogTableName);

				// Check if it is relevant to any of my measure groups
				if (!result)
				{
					MultipleTableMeasureGroupRelatedTable[] relatedTables = relationshipsByRelatedTableName.Values.ToArray();
					// The search stops at the first related table that supplies a source.
					for (int index = 0; !result && index < relatedTables.Count(); index++)
					{
						result = AttributeHasSourceFromTable(measuresAttribute, relatedTables[index].RelatedTableName);
					}
				}
			}

			return result;
		}

		public override void AddJoin(SelectQuery query, QueryProperties properties)
		{
			base.AddJoin(query, properties);

			// The base join is added first. The related tables are then joined onto the query that
			// already holds it.
			AddRelatedTableJoinsIfNecessary(query);
		}

		public override Column DatabaseColumn(ICatalogProvider catalogProvider, string catalogTableName, string columnName)
		{
			Contract.RequiresNotNull(catalogProvider, nameof(catalogProvider));
			Contract.RequiresNotNullOrEmpty(catalogTableName, nameof(catalogTableName));
			Contract.RequiresNotNullOrEmpty(columnName, nameof(columnName));

			Column column = null;

			Entity table = TableForCatalogTableName(catalogTableName);
			if (table != null)
			{
				column = catalogProvider.DatabaseColumn(catalogTableName, columnName, table);
			}

			return column;
		}

		public override bool PushWhereClause(string tableName, string columnName, SingleDimensionSelection selection)
		{
			bool result = false;

			ColumnAttributeDimension attributeDimension = AttributeForColumnName(columnName);
			if (attributeDimension != null)
			{
				bool include = false;
				Entity table = null;

				// Returns false when no attribute matches the column, when the table is neither
				// main nor related, or when the helper builds no clause. Nothing is recorded in
				// any of these cases.
				if (tableName.Equals(CatalogTableName, StringComparison.OrdinalIgnoreCase))
				{
					table = Table;
					include = true;
				}
				else
				{
					MultipleTableMeasureGroupRelatedTable relatedTable = relationshipsByRelatedTableName.Values
						.FirstOrDefault(rt => rt.RelatedTableName.Equals(tableName, StringComparison.OrdinalIgnoreCase));
					if (relatedTable != null)
					{
						table = relatedTable.RelatedTable;
						include = true;
					}
				}

				if (include)
				{
					IWhereClause whereClause = QuerySpecHelper.PushWhereClause(attributeDimension, selection, table, tableName, querySyntaxFactory);
					if (whereClause != null)
					{
						// The table is recorded here so that its join is added even if no selected
						// column comes from it. Otherwise the pushed filter would refer to a table
						// missing from the query.
						tablesRequiredForPushedWhereClauses.Add(table);
						whereClauses.Add(whereClause);
						result = true;
					}
				}
			}

			return result;
		}

		public override AttributeDimension AttributeDimension(string tableName, string parentDimensionAttributeName)
		{
			AttributeDimension result = null;

			// DatabaseColumn logic is the same as if the dimension were recalculated with the attributeId we've been given
			MultipleTableMeasureGroupRelatedTable relatedTable = relationshipsByRelatedTableName.Values
				.FirstOrDefault(rt => rt.RelatedTableName.Equals(tableName, StringComparison.OrdinalIgnoreCase));

			// Returns null for a table this spec does not know. The attribute is otherwise
			// resolved by column name, whatever table it came from.
			if (tableName.Equals(CatalogTableName, StringComparison.OrdinalIgnoreCase) || relatedTable != null)
			{
				result = AttributeForColumnName(parentDimensionAttributeName);
			}

			return result;
		}

		#endregion

		#region Protected Methods

		protected bool AttributeHasSourceFromTable(OlapElement element, string catalogTableName)
		{
			bool result = false;

			MeasuresAttributeDimension measuresAttribute = element as MeasuresAttributeDimension;
			if (measuresAttribute != null)
			{
				// Only measures attribute dimensions can match, so any other element yields false.
				return measuresAttribute.Sources.Any(s => s.CatalogTableName.Equals(catalogTableName, StringComparison.OrdinalIgnoreCase));
			}

			return result;
		}

		#endregion

		#region Private Methods

		private bool AddToTreeRecursive(JoinTree joinTree, JoinTree parentTree)
		{
			bool result = false;
			// A tree is placed under a parent whose foreign table name equals its own table name.
			// This comparison is case-sensitive, unlike the table name lookups elsewhere.
			if (parentTree.Table.Relationship.ForeignTableName == joinTree.Table.Relationship.TableName)
			{
				parentTree.ChildTables.Add(joinTree);
				result = true;
			}

			if (!result)
			{
				for (int index = 0; !result && index < parentTree.ChildTables.Count; index++)
				{
					JoinTree childJoinTree = parentTree.ChildTables[index];
					result = AddToTreeRecursive(joinTree, childJoinTree);
				}
			}

			return result;
		}

		private void AddRelatedTableJoinsIfNecessary(SelectQuery query)
		{
			List<JoinTree> trees = new List<JoinTree>();

			foreach (MultipleTableMeasureGroupRelatedTable relatedTable in relationshipsByRelatedTableName.Values)
			{
				// I need to know the relationship...
				JoinTree tree = new JoinTree { Table = relatedTable };

				// I need to know if any measures were requested off of "the related table"
				// I need to know if any criteria are requested off of "the related table"
				bool relevant, filtered;
				bool added = false;

				// Put the table in the right place in the tree...
				foreach (JoinTree existingTree in trees)
				{
					added = AddToTreeRecursive(tree, existingTree);
					if (added)
					{
						break;
					}
				}

				// A table whose parent is not yet in any tree becomes a root of its own for now. It
				// is moved under its parent once all related tables have been placed.
				if (!added)
				{
					trees.Add(tree);
				}

				relevant = selectClauseAttributes.Any(a => AttributeHasSourceFromTable(a, relatedTable.RelatedTableName));

				if (!relevant)
				{
					// Check if an outtrigger table is required for a pushed where clause
					relevant = tablesRequiredForPushedWhereClauses.Contains(relatedTable.RelatedTable);
				}

				// I need to know if any of the report criteria refer to "the related table"
				filtered = false;
				for (int index = 0; !filtered && index < reportSpec.Selections.Count; index++)
				{
					Dimension[] dimensions = reportSpec.Selections[index].Dimensions.ToArray();
					for (int dindex = 0; !filtered && dindex < dimensions.Count(); dindex++)
					{
						filtered = AttributeHasSourceFromTable(dimensions[dindex], relatedTable.RelatedTableName);
					}
				}

				// I need to know if any of the measure group filter criteria refer to "the related table"
				if (!filtered)
				{
					MultipleTableMeasureGroup measureGroup = (MultipleTableMeasureGroup)MeasureGroup;
					foreach (IHasTableName hasTableName in measureGroup.FilterCriteria.OfType<IHasTableName>())
					{
						if (hasTableName.TableName.Equals(relatedTable.RelatedTableName, StringComparison.OrdinalIgnoreCase))
						{
							filtered = true;
						}
					}
				}

				// Any table that is filtered on must also be joined.
				relevant |= filtered;

				// I need to know the relevance and filter status of any child table of "the related table"
				for (int index = 0; index < ChildQuerySpecs.Count; index++)
				{
					IRelatableQuerySpec childQuerySpec = ChildQuerySpecs[index];
					// A child query spec linked through this related table forces the join when
					// the child needs its own join. Its where clause also counts as filtering this
					// table.
					if (childQuerySpec.RelationshipToParent.TableName.Equals(relatedTable.RelatedTableName, StringComparison.OrdinalIgnoreCase))
					{
						relevant = relevant || childQuerySpec.ShouldAddJoin;
						filtered = filtered || childQuerySpec.HasWhereClause;
					}
				}

				// ---
				// I need to include the "JoinRequired" flag and the "HasWhereCriteria" flag into the JoinTree object so I can accurately
				// create joins as either regular or inner
				// ---
				tree.JoinRequiredForThisTable = relevant;
				tree.ThisTableHasFilterCriteria = filtered;
			}

			// Roots whose parent was placed after them are moved under that parent.
			foreach (JoinTree orphan in trees.ToList())
			{
				foreach (JoinTree existingTree in trees.ToList())
				{
					if (existingTree != orphan && AddToTreeRecursive(orphan, existingTree))
					{
						trees.Remove(orphan);
						break;
					}
				}
			}

			// The add methods work off of the "AddJoinForParent" flag, not the "Required" flag
			foreach (JoinTree tree in trees)
			{
				AddJoinsRecursive(tree, query);
			}
		}

		private void AddJoinsRecursive(JoinTree joinTree, SelectQuery query)
		{
			// When this is false, no table below it needs a join either, so the whole subtree can
			// be skipped.
			if (joinTree.AddParentJoin)
			{
				// Resolve the join type to not be Inner if there are no filter results...
				MultipleTableMeasureGroupRelatedTable relatedTable = joinTree.Table;
				// Whether this table carries filter criteria is passed to the helper, so the
				// relationship's declared join type can be changed when nothing filters on the
				// table.
				JoinType joinType = QuerySpecHelper.GetJoinType(relatedTable.Relationship.JoinType, joinTree.ThisTableHasFilterCriteria);
				Join join = query.QuerySyntaxFactory.Joins.Join();
				join.JoinType = joinType;
				join.To = relatedTable.RelatedTable;

				foreach (LinkCriteria linkCriteria in relatedTable.Relationship.LinkCriteria)
				{
					QuerySpecHelper.JoinCriteria(linkCriteria, join, query.QuerySyntaxFactory);
				}

				query.Join(join);

				foreach (JoinTree childTree in joinTree.ChildTables)
				{
					AddJoinsRecursive(childTree, query);
				}
			}
		}

		protected override IWhereClause CreateWhereClause(ISelection selection, QuerySyntaxFactory querySyntaxFactory)
		{
			// Need to generate the query off of the main table first, then look at related tables

			TableAndCatalogTableName[] temporaryTables = {
				new TableAndCatalogTableName(CatalogTableName, Table)
			};
			// The selection is tried against the main table first. The related tables are tried
			// only when that yields nothing, and the first related table that produces a clause
			// wins.
			IWhereClause result = SelectionQueryGeneration.ToQuery(selection, temporaryTables, querySyntaxFactory);

			// If nothing was found, look at the related tables
			if (result == null)
			{
				MultipleTableMeasureGroupRelatedTable[] relatedTables = relationshipsByRelatedTableName.Values.ToArray();
				for (int index = 0; result == null && index < relatedTables.Count(); index++)
				{
					MultipleTableMeasureGroupRelatedTable relatedTable = relatedTables[index];

					temporaryTables = new[] {
						new TableAndCatalogTableName(relatedTable.RelatedTableName, relatedTable.RelatedTable)
					};
					result = SelectionQueryGeneration.ToQuery(selection, temporaryTables, querySyntaxFactory);
				}
			}

			return result;
		}
		
		/// <summary>
		/// Returns null for a table that is neither the main table nor a related table. Callers
		/// skip such sources rather than fail.
		/// </summary>
		private Entity TableForCatalogTableName(string catalogTableName)
		{
			Entity table = null;

			if (catalogTableName.Equals(CatalogTableName, StringComparison.OrdinalIgnoreCase))
			{
				table = Table;
			}
			else
			{
				MultipleTableMeasureGroupRelatedTable relatedTable = null;
				if (relationshipsByRelatedTableName.TryGetValue(catalogTableName.ToLowerInvariant(), out relatedTable))
				{
					table = relatedTable.RelatedTable;
				}
			}

			return table;
		}

		/// <summary>
		/// The filter query needs the same related-table joins as the main query, built from the
		/// same relevance rules.
		/// </summary>
		protected override void AddMultitableMeasureGroupJoinToMeasureGroupFilterQuery(SelectQuery query, QueryProperties properties)
		{
			AddRelatedTableJoinsIfNecessary(query);
		}
		#endregion

		#endregion

		private class JoinTree
		{
			public MultipleTableMeasureGroupRelatedTable Table { get; set; }
			public bool JoinRequiredForThisTable { get; set; }
			/// <summary>
			/// A related table is joined when it is needed itself or when any table below it is
			/// needed. A child join links through its parent, so the parent must be in the query
			/// too.
			/// </summary>
			public bool AddParentJoin
			{
				get
				{
					if (!JoinRequiredForThisTable)
					{
						return ChildTables.Any(t => t.AddParentJoin);
					}

					return true;
				}
			}
			public bool ThisTableHasFilterCriteria { get; set; }
			public bool TreeHasFilterCriteria
			{
				get
				{
					if (!ThisTableHasFilterCriteria)
					{
						return ChildTables.Any(t => t.TreeHasFilterCriteria);
					}

					return true;
				}
			}
			public List<JoinTree> ChildTables { get; } = new List<JoinTree>();
		}
	}
}
