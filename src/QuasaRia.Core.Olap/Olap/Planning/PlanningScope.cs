/*
 * Defines a planning scope as a list of user group ids paired with a selection, plus a comparer
 * that matches scopes by content. Both equivalence and the reset of non-persistable state pass
 * through to Selection, so a null Selection makes them throw.
 */
using System;
using System.Collections.Generic;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Serialization.Reports;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Planning
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PlanningScope : IPersistable
    {
        [JsonProperty]
        public List<Guid> UserGroupIds { get; set; } = new List<Guid>();

        [JsonProperty]
        public ISelection Selection { get; set; }


        public bool AreEquivalent(PlanningScope editedScope) => UserGroupIds.AreEquivalentRegardlessOfOrder(editedScope.UserGroupIds) && Selection.AreEquivalent(editedScope.Selection);

        public bool ResetNonPersistables(ResetNonPersistablesEventArgs args) => Selection.ResetNonPersistables(args);
    }


    public class PlanningScopeEquivalenceComparer : IEqualityComparer<PlanningScope>
    {
        public bool Equals(PlanningScope x, PlanningScope y) => x.AreEquivalent(y);

        /// <summary>
        /// Hashes only the distinct user group ids, ignoring their order, so equivalent scopes
        /// built from different instances hash the same.
        /// </summary>
        public int GetHashCode(PlanningScope obj)
        {
            // Starting at zero means a null or empty id list hashes to 0. Selection is not hashed
            // at all.
            var hash = 0;
            // Duplicates are removed before the XOR, so ids [a, a, b] hash to a ^ b, the same as
            // [b, a]. Without the set, the two a values would cancel each other out.
            if (obj.UserGroupIds != null)
                foreach (var id in new HashSet<Guid>(obj.UserGroupIds))
                    hash ^= id.GetHashCode();
            return hash;
        }
    }
}
