using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Reports.Results.Grouping.Keys;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Serialization.Reports;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace QuasaRia.Core.Olap.Reports.Results.Grouping
{
	/// <summary>
	/// Only the flat list is serialized. The key lookup and the root list are rebuilt from it by
	/// ResetNonPersistables after deserialization.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class HierarchyRuntimeDataCollection : IDisposable
	{
		[JsonProperty]
		private UniqueList<HierarchyRuntimeData> allHierarchyData = new UniqueList<HierarchyRuntimeData>();

		private Dictionary<HierarchyDataKey, HierarchyRuntimeData> hierarchyDataByKey = new Dictionary<HierarchyDataKey, HierarchyRuntimeData>();

		private UniqueList<HierarchyRuntimeData> rootHierarchyData = new UniqueList<HierarchyRuntimeData>();

		/// <summary>
		/// Indicates whether this instance has been disposed
		/// </summary>
		private bool disposed;

		/// <summary>
		/// Returns the top level HierarchyRuntimeData objects maintained by this instance
		/// </summary>
		public IEnumerable<HierarchyRuntimeData> RootHierarchyData
		{
			get { return rootHierarchyData; }
		}

		/// <summary>
		/// Returns all HierarchyRuntimeData objects maintained by this instance, including root ones
		/// </summary>
		public IEnumerable<HierarchyRuntimeData> All
		{
			// This enumerates the key lookup, so groups that share an equal key appear once, with
			// the last one added winning.
			get { return hierarchyDataByKey.Values; }
		}

		/// <summary>
		/// Adds a HierarchyRuntimeData to this instance
		/// </summary>
		/// <param name="hierarchyData"></param>
		public void Add(HierarchyRuntimeData hierarchyData)
		{
			Contract.RequiresNotNull(hierarchyData, "hierarchyData");
			// A key is required because every group is indexed by it.
			Contract.RequiresNotNull(hierarchyData.Key, "Key");
			allHierarchyData.Add(hierarchyData);
			CacheHierarchyData(hierarchyData);
		}

		/// <summary>
		/// Disposes of <see cref="HierarchyRuntimeData"/> objects maintained by this instance.
		/// </summary>
		public void Dispose()
		{
			if (!disposed)
			{
                foreach (HierarchyRuntimeData hierarchyData in this.allHierarchyData)
                {
                    // Each group is disposed before the lists are cleared, so parent and child
                    // links are released even while other holders keep references to the groups.
                    hierarchyData.Dispose();                
				}

                this.allHierarchyData.Clear();
                this.hierarchyDataByKey.Clear();
                this.rootHierarchyData.Clear();
                this.disposed = true;
			}
		}

		/// <summary>
		/// Gets the HierarchyRuntimeData associated with the given HierarchyDataKey
		/// </summary>
		/// <param name="groupKey"></param>
		/// <returns></returns>
		public HierarchyRuntimeData Get(HierarchyDataKey groupKey)
		{
			Contract.RequiresNotNull(groupKey, "groupKey");
			HierarchyRuntimeData result;
			// An unknown key yields null rather than throwing.
			hierarchyDataByKey.TryGetValue(groupKey, out result);
			return result;
		}

        public bool ResetNonPersistables(ResetNonPersistablesEventArgs args, Hierarchy hierarchy)
        {
            bool result = true;
            var olapArgs = (OlapResetNonPersistablesEventArgs)args;
            foreach (var hierarchyRuntimeData in this.allHierarchyData)
            {
                // The return value of each group's reset, including a failed node lookup, is
                // ignored, and the method always returns true.
                hierarchyRuntimeData.ResetNonPersistables(args, hierarchy);
                // The lookup is rebuilt after the reset, because the keys and parent links come
                // back from the serialized data.
                this.CacheHierarchyData(hierarchyRuntimeData);
            }
            return result;
        }

        private void CacheHierarchyData(HierarchyRuntimeData hierarchyData)
        {
            this.hierarchyDataByKey[hierarchyData.Key] = hierarchyData;
            // Only groups with no parent at the time they are cached become roots, so a parent
            // must be linked before the group is added.
            if (hierarchyData.ParentGroup == null)
            {
                rootHierarchyData.Add(hierarchyData);
            }
        }
    }
}
