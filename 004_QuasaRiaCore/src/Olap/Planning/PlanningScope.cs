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


        /// <summary>
        /// User group order is ignored. Throws if Selection is null.
        /// </summary>
        public bool AreEquivalent(PlanningScope editedScope) => UserGroupIds.AreEquivalentRegardlessOfOrder(editedScope.UserGroupIds) && Selection.AreEquivalent(editedScope.Selection);

        public bool ResetNonPersistables(ResetNonPersistablesEventArgs args) => Selection.ResetNonPersistables(args);
    }


    public class PlanningScopeEquivalenceComparer : IEqualityComparer<PlanningScope>
    {
        public bool Equals(PlanningScope x, PlanningScope y) => x.AreEquivalent(y);

        /// <summary>
        /// Hashes the list and selection objects themselves, so equivalent scopes built from
        /// different instances may hash differently.
        /// </summary>
        public int GetHashCode(PlanningScope obj) => Utilities.HashCodeGenerator.Generate(new object[] { obj.UserGroupIds, obj.Selection }, 1);
    }
}
