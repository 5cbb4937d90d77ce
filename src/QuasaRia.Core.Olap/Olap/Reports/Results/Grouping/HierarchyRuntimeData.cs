using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Reports.Results.Grouping.Keys;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Serialization.Reports;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Olap.Reports.Results.Grouping
{
	/// <summary>
	/// An abstract base class for classes that contain the runtime data of a Hierarchy that's in rows or columns
	/// of the olap report.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public abstract class HierarchyRuntimeData : IDisposable
	{
		/// <summary>
		/// The id is a unique identifier for this group.
		/// </summary>
		[JsonProperty]
		private Guid id = Guid.NewGuid();

		/// <summary>
		/// Returns true if this group is expanded, triggering the display of the groups' children
		/// </summary>
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
		private bool expanded;

		/// <summary>
		/// Contains the child groups of this group.
		/// </summary>
		private List<HierarchyRuntimeData> children = new List<HierarchyRuntimeData>();

		/// <summary>
		/// Identifies the current cell on the report grid for this snap shot of grouping data
		/// </summary>
		private int index;

		/// <summary>
		/// The depth of this hierarchy data (used for indentation in ragged hierarchies)
		/// </summary>
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
		private int depth;

		/// <summary>
		/// The dimension associated with this group.
		/// </summary>
		[JsonProperty]
		private Dimension dimension;

		/// <summary>
		/// The key unique identifying this group
		/// </summary>
		[JsonProperty]
		protected HierarchyDataKey key;

		/// <summary>
		/// If true, this object has been disposed
		/// </summary>
		private bool disposed;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="dimension">Dimension to which this group applies</param>
		/// <param name="depth">The depth of this hierarchy data</param>
		/// <param name="index">The index of this group on the report grid</param>
		public HierarchyRuntimeData(Dimension dimension, int depth, int index)
		{
			// Dimension is required for grouping, but depth and index are stored without the
			// non-negative checks that their property setters apply.
			Contract.RequiresNotNull(dimension, "dimension");
			this.dimension = dimension;
			this.depth = depth;
			this.index = index;
		}

		/// <summary>
		/// parameterless ctor for serialization only
		/// </summary>
		public HierarchyRuntimeData()
		{
		}

		/// <summary>
		/// Returns the HierarchyDataKey.
		/// </summary>
		public HierarchyDataKey Key
		{
			get { return this.key; }
		}

		/// <summary>
		/// Returns true if this group is expanded, triggering the display of the groups' children
		/// </summary>
		public bool Expanded
		{
			get { return this.expanded; }
			set { this.expanded = value; }
		}

		/// <summary>
		/// Gets or sets the depth of this hierarchy data (used for indentation in ragged hierarchies)
		/// </summary>
		public int Depth
		{
			get { return this.depth; }
			set
			{
				// Depth feeds indentation, so a negative value is rejected.
				Contract.RequiresNonNegative(value, "value must not be negative.");
				this.depth = value;
			}
		}

		/// <summary>
		/// Gets the indentation of this hierarchydata.
		/// </summary>
		/// <value>
		/// The indentation.
		/// </value>
		public virtual int Indentation
		{
			// By default the indentation equals the depth; subclasses may override this.
			get { return this.depth; }
		}

		/// <summary>
		/// Gets or sets the Index of this group
		/// </summary>
		public int Index
		{
			get { return this.index; }
			set
			{
				Contract.RequiresNonNegative(value, "value");
				this.index = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [expand collapse enabled].
		/// </summary>
		/// <value>
		/// <c>true</c> if [expand collapse enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool ExpandCollapseEnabled { get; set; }

		/// <summary>
		/// Returns True if this group has children.
		/// </summary>
		public bool HasLeaves
		{
			// This counts child groups rather than leaf rows, so a group with any child, even one
			// that has children of its own, returns true.
			get { return this.children.Any(); }
		}

		/// <summary>
		/// Returns a list of child HierarchyGroups.
		/// </summary>
		public IReadOnlyList<HierarchyRuntimeData> Children
		{
			get { return this.children; }
		}

		/// <summary>
		/// Returns the ParentGroup if this group is a child group.
		/// </summary>
		public HierarchyRuntimeData ParentGroup { get; private set; }

		/// <summary>
		/// Returns the Dimension to which this group applies
		/// </summary>
		public Dimension Dimension
		{
			get { return this.dimension; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance is hierarchy group.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is hierarchy group; otherwise, <c>false</c>.
		/// </value>
		public virtual bool IsHierarchyLabel
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance visible.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance visible; otherwise, <c>false</c>.
		/// </value>
		public virtual bool Visible
		{
			// A group is visible only if every ancestor up to the root is expanded; a root group
			// is always visible, whatever its own Expanded value.
			get { return this.CalculateVisibilityRecursive(this.ParentGroup); }
		}

		/// <summary>
		/// Adds a child to this hierarchy
		/// </summary>
		/// <param name="child"></param>
		public void AddChild(HierarchyRuntimeData child)
		{
			Contract.RequiresNotNull(child, "child");
			this.children.Add(child);
			// The back-reference is set here only; adding the same child to two parents leaves it
			// in both child lists with only the second as its ParentGroup.
			child.ParentGroup = this;
		}

		/// <summary>
		/// Calulates the minimum and maximum indexes of this group and all sub groups
		/// </summary>
		/// <param name="startIndex">the minimum index</param>
		/// <param name="endIndex">the maximum index</param>
		public void CalculateIndexes(out int startIndex, out int endIndex)
		{
			// These are seeded so that any real index replaces them; this group's own Index is
			// always folded in below, so the sentinels never escape. With children at 4 and 7 and
			// own index 3, the result is 3..7.
			startIndex = int.MaxValue;
			endIndex = int.MinValue;
			foreach (HierarchyRuntimeData child in this.children)
			{
				int childMin;
				int childMax;
				child.CalculateIndexes(out childMin, out childMax);
				startIndex = Math.Min(startIndex, childMin);
				endIndex = Math.Max(endIndex, childMax);
			}

			startIndex = Math.Min(startIndex, this.Index);
			endIndex = Math.Max(endIndex, this.Index);
		}

		/// <summary>
		/// Releases the references to the parent group and child groups held by this instance.
		/// </summary>
		public void Dispose()
		{
			// Dispose runs once; it breaks parent and child links so that the group graph is not
			// kept alive through cross references. It does not dispose the children.
			if (!this.disposed)
			{
				this.ParentGroup = null;
				this.children.Clear();
				this.disposed = true;
			}
		}

		/// <summary>
		/// Resets child elements from Inflated=>Transient properties, check for stale cached objects.
		/// </summary>
		/// <param name="args">The <see cref="ResetNonPersistablesEventArgs" /> instance containing the event data.</param>
		/// <param name="hierarchy">The hierarchy that holds this hierarchy group.</param>
		/// <returns>
		/// true if args represent a logical deserialization.
		/// </returns>
		public virtual bool ResetNonPersistables(ResetNonPersistablesEventArgs args, Hierarchy hierarchy)
		{
			return true;
		}

		/// <summary>
		/// This walks up the ancestor chain and stops at the first collapsed ancestor.
		/// </summary>
		private bool CalculateVisibilityRecursive(HierarchyRuntimeData parentGroup)
		{
			bool result = true;
			if (parentGroup != null)
			{
				result = parentGroup.Expanded;

				if (result)
					result = this.CalculateVisibilityRecursive(parentGroup.ParentGroup);
			}

			return result;
		}
	}
}
