using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Hierarchies.BillOfMaterials;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Reports.Results.Grid;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Columns;
using QuasaRia.Core.Reports.Olap.Results;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Olap.Reports.Results.Grouping.Builders
{
	/// <summary>
	/// Builds hierarchy group data out of a <see cref="QuasaRia.Core.Olap.Elements.Hierarchies.ParentChildHierarchy"/>
	/// </summary>
	public class ParentChildHierarchyRuntimeDataBuilder : HierarchyRuntimeDataBuilder
	{
		#region Fields
		/// <summary>
		/// The associated <see cref="ParentChildHierarchy"/>
		/// </summary>
		protected ParentChildHierarchy parentChildHierarchy;

		/// <summary>
		/// Provides access to relationship metadata
		/// </summary>
		protected ISchemaProvider schema;

		/// <summary>
		/// The cube name, used with the schema to look up related dimensions; it must be non-empty.
		/// </summary>
		protected string cubeName;
		#endregion Fields

		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parentChildHierarchy">The hierarchy associated with the runtime data this builder will generate</param>
		/// <param name="schema">Provides schema metadata to the builder</param>
		/// <param name="cubeName">Provides the cube to use withe the schema to evaluate dimensional relationships</param>
		public ParentChildHierarchyRuntimeDataBuilder(ParentChildHierarchy parentChildHierarchy, ISchemaProvider schema, string cubeName)
			: base(parentChildHierarchy)
		{
			Contract.RequiresNotNull(parentChildHierarchy, "parentChildHierarchy");
			Contract.RequiresNotNull(schema, "schema");
			Contract.RequiresNotNullOrEmpty(cubeName, "cubeName");
			this.parentChildHierarchy = parentChildHierarchy;
			this.schema = schema;
			this.cubeName = cubeName;
		}

		/// <summary>
		/// Evaluates whether expand/collapse functionality can be applied to the given <see cref="ParentChildHierarchy"/> and column definitions
		/// </summary>
		/// <param name="parentChildHierarchy">The hierarchy associated with the runtime data this builder will generate</param>
		/// <param name="schema">Provides schema metadata to the builder</param>
		/// <param name="cubeName">Provides the cube to use withe the schema to evaluate dimensional relationships</param>
		/// <param name="columnDefinitions">The columns of the 2d grid</param>
		/// <returns>True if expand/collapse will be visible, else false</returns>
		/// <remarks>
		/// If the hierarchy's dimension is on the report at an ordinal lower than another dimension associated with a leaf cell in a column,
		/// and if that other dimension has a one-to-one relationship with the hierarchy's dimension, then that appears to be the
		/// case where structured hierarchies, etc. can be used, so disable expand/collapse.
		/// </remarks>
		public static bool ExpandCollapsePossible(
			ParentChildHierarchy parentChildHierarchy,
			ISchemaProvider schema,
			string cubeName,
			IEnumerable<ColumnDefinition> columnDefinitions)
		{
			bool result = true;

			Dimension dim = parentChildHierarchy.Dimension;
			IEnumerable<Dimension> relatedDims = schema.GetRelatedDimensions(cubeName, dim.UniqueName);

			// Maps each column's first dimension to that column's ordinal; if several columns
			// share a dimension, the last one wins.
			Dictionary<Dimension, int> dimOrdinalMap = new Dictionary<Dimension, int>();
			foreach (ColumnDefinition columnDefinition in columnDefinitions)
			{
				Dimension columnDimension = columnDefinition.Tuple.OfType<Dimension>().FirstOrDefault();
				if (columnDimension != null)
				{
					dimOrdinalMap[columnDimension] = columnDefinition.Ordinal;
				}
			}

			int dimOrdinal;
			if (dimOrdinalMap.TryGetValue(dim, out dimOrdinal))
			{
				// An ordinal of -1 disables expand/collapse for the dimension.
				if (dimOrdinal == -1)
				{
					result = false;
				}
				else
				{
					foreach (KeyValuePair<Dimension, int> kvp in dimOrdinalMap)
					{
						// Only dimensions at a higher ordinal matter; whitespace dimensions are
						// always ignored.
						bool quickTest = kvp.Value > dimOrdinal;

						bool whitespaceDim = kvp.Key is WhitespaceDimension;
						// One later, non-whitespace dimension without a one-to-one relationship is
						// enough to disable expand/collapse.
						if (quickTest && !whitespaceDim && !dim.HasOneToOneRelationshipWith(kvp.Key, relatedDims))
						{
							result = false;
						}
					}
				}
			}
			else
			{
				// Expand/collapse is also disabled when the hierarchy's dimension is not in any
				// column.
				result = false;
			}

			return result;
		}
		#endregion Constructor

		#region Methods

		protected override void BuildGroups(HierarchyRuntimeDataCollection hierarchyGroups, OlapQueryResult olapQueryResult, OlapReportSpec reportSpec, HierarchyRuntimeDataCollection lastReportRunHierarchyDataCollection)
		{
			// When expand/collapse is not possible, no groups are built and the result collection
			// stays empty.
			if (ExpandCollapsePossible(parentChildHierarchy, schema, cubeName, reportSpec.ColumnDefinitions))
			{
				if (!(this.parentChildHierarchy is BillOfMaterialsHierarchy))
				{
					this.BuildParentChildGroups(hierarchyGroups, olapQueryResult, reportSpec, lastReportRunHierarchyDataCollection);
				}
				else
				{
					// Bill-of-materials rows already carry their runtime data on the cells, so it
					// is collected and re-indexed rather than created.
					this.UpdateBillOfMaterialsHierarchyData(hierarchyGroups, olapQueryResult, reportSpec, lastReportRunHierarchyDataCollection);
				}
			}
		}

		private void BuildParentChildGroups(HierarchyRuntimeDataCollection hierarchyDataCollection, OlapQueryResult olapQueryResult, OlapReportSpec reportSpec, HierarchyRuntimeDataCollection lastReportRunHierarchyDataCollection)
		{
			// determines if this group is a child group, and sets up the ParentGroup if it is.
			int dimIndex = olapQueryResult.DimensionIndex(this.parentChildHierarchy.Dimension);
			// This is a stack of open ancestors keyed by depth; the row walk direction must put a
			// parent before its children, which is why the order follows ParentFirst.
			var parentByDepth = new Dictionary<int, ParentChildHierarchyRuntimeData>();
			if (dimIndex != -1)
			{
				if (this.parentChildHierarchy.ParentFirst)
				{
					for (int i = 0; i < olapQueryResult.RawDataGrid.RowCount; i++)
					{
						this.ProcessRow(hierarchyDataCollection, olapQueryResult, i, dimIndex, parentByDepth, lastReportRunHierarchyDataCollection);
					}
				}
				else
				{
					for (int i = olapQueryResult.RawDataGrid.RowCount - 1; i >= 0; i--)
					{
						this.ProcessRow(hierarchyDataCollection, olapQueryResult, i, dimIndex, parentByDepth, lastReportRunHierarchyDataCollection);
					}
				}
			}
		}

		private void ProcessRow(HierarchyRuntimeDataCollection hierarchyDataCollection, OlapQueryResult olapQueryResult, int rowIndex, int dimIndex, Dictionary<int, ParentChildHierarchyRuntimeData> parentByDepth, HierarchyRuntimeDataCollection lastReportRunHierarchyDataCollection)
		{
			var row = olapQueryResult.RawDataGrid[rowIndex];
			var downTuple = row.DownTuple;
			// Rows with an empty down tuple are skipped.
			if (downTuple.Any())
			{
				var cell = row[dimIndex];
				// The first member of the cell's tuple at the dimension column identifies the row.
				Member rowMemb = cell.Tuple.Cast<Member>().First();
				if (this.parentChildHierarchy.HasMember(rowMemb))
				{
					ParentChildNode thisNode = this.parentChildHierarchy.GetNode(rowMemb);
					bool dataNodeCreated = false;

					// A member that the hierarchy includes but that has no node gets a transient
					// leaf node, borrowing its format from the node that includes it.
					if (thisNode == null)
					{
						thisNode = new ParentChildNode();
						thisNode.SetHierarchy(this.parentChildHierarchy);
						thisNode.NodeType = HierarchyNodeType.Leaf;
						thisNode.SetMember(rowMemb);
						dataNodeCreated = true;
						Member includedBy = this.parentChildHierarchy.IncludedBy(rowMemb);
						if (includedBy != null)
						{
							ParentChildNode includedByNode = this.parentChildHierarchy.GetNode(includedBy);
							thisNode.Format = includedByNode?.Format;
						}
					}

					var pointyData = new ParentChildHierarchyRuntimeData(downTuple, rowMemb.Dimension, thisNode, 0, rowIndex) { ExpandCollapseEnabled = this.parentChildHierarchy.ExpandCollapseEnabled };

					var isExpanded = true;
					// Only leaf nodes honor the last-run state and the default behavior; all other
					// nodes are always expanded.
					if (this.parentChildHierarchy.ExpandCollapseEnabled && thisNode.NodeType == HierarchyNodeType.Leaf)
					{
						isExpanded = this.parentChildHierarchy.DefaultExpandCollapseBehavior == DefaultExpandCollapseBehavior.Expanded;
						var lastEntry = lastReportRunHierarchyDataCollection?.Get(pointyData.Key);
						if (lastEntry != null)
						{
							isExpanded = lastEntry.Expanded;
						}
					}

					pointyData.Expanded = isExpanded;

					// determine my relationship to other PointyHierGrps
					int depth = 0;
					bool hasParent = false;
					// This pops the deepest candidate parents until one claims this node, either
					// directly or through a range or wildcard child node that contains its member.
					while (!hasParent && parentByDepth.Keys.Count > 0)
					{
						int possibleParentDepth = parentByDepth.Keys.Max();
						ParentChildHierarchyRuntimeData possibleParent = parentByDepth[possibleParentDepth];

						hasParent = possibleParent.Node.Children.Contains(thisNode);

						if (!hasParent)
						{
							hasParent = possibleParent.Node.Children.Where(c => c.NodeType == HierarchyNodeType.Range || c.NodeType == HierarchyNodeType.Wild).Any(n => n.Member.Contains(thisNode.Member, RelatedMemberVariableComparison.EffectiveMember));
						}

						// On a match, depth becomes the parent's depth plus one; a row with no
						// parent gets depth 0.
						depth = possibleParentDepth;

						if (hasParent)
						{
							possibleParent.AddChild(pointyData);
							// Deeper entries that were left from before are not cleared here. They
							// are removed later, when they fail as candidates.
							parentByDepth[possibleParentDepth + 1] = pointyData;
							depth++;
							if (dataNodeCreated)
								thisNode.IsSubmittable = !possibleParent.Node.IsSubmittable;
						}
						else
						{
							parentByDepth.Remove(possibleParentDepth);
						}
					}

					pointyData.Depth = depth;

					// Attach the runtime data object to the cell
					cell.HierarchyData = pointyData;

					// Add the runtime data object to the collection
					hierarchyDataCollection.Add(pointyData);

					if (!hasParent)
					{
						// A row without a parent starts a new root and replaces any existing
						// depth-0 entry.
						parentByDepth[0] = pointyData;
					}
				}
			}
		}

		private void UpdateBillOfMaterialsHierarchyData(HierarchyRuntimeDataCollection hierarchyGroups, OlapQueryResult olapQueryResult, OlapReportSpec reportSpec, HierarchyRuntimeDataCollection lastReportRunHierarchyDataCollection)
		{
			int dimIndex = olapQueryResult.DimensionIndex(this.parentChildHierarchy.Dimension);
			if (dimIndex != -1)
			{
				int rowIndex = 0;
				foreach (ResultsRow resultsRow in olapQueryResult.RawDataGrid)
				{
					DataCell cell = resultsRow[dimIndex];
					if (cell.HierarchyData != null)
					{
						hierarchyGroups.Add(cell.HierarchyData);
						this.SetExpansionFromLastReportRun(cell.HierarchyData, lastReportRunHierarchyDataCollection, reportSpec.ActiveHierarchy.DefaultExpandCollapseBehavior);
						// Each row's position in the raw grid becomes the group's index, counting
						// skipped rows.
						cell.HierarchyData.Index = rowIndex;
						cell.HierarchyData.ExpandCollapseEnabled = this.parentChildHierarchy.ExpandCollapseEnabled;
					}

					rowIndex++;
				}
			}
		}
		#endregion Methods
	}
}
