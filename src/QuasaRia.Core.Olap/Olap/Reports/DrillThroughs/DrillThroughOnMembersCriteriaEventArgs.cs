/*
 * Carries the criteria for a drill through on one dimension, either as an explicit list of members
 * or as a single-dimension selection. Each constructor fills one of the two. DrillOnSelection
 * tells the consumer which of them to use. Both private fields are marked for JSON, so the state
 * survives serialization even though it has no public setters.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Selections;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Olap.Reports.DrillThroughs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class DrillThroughOnMembersCriteriaEventArgs : System.EventArgs
    {
        [JsonProperty]
        private List<Member> selectedMembers = new List<Member>();
        public IEnumerable<Member> SelectedMembers
        {
            get
            {
                return selectedMembers;
            }
        }
        [JsonProperty]
        private SingleDimensionSelection selection;

        public SingleDimensionSelection Selection
        {
            get
            {
                return selection;
            }
        }

        public bool DrillOnSelection
        {
            get
            {
                // Members take priority. For example, with two members and a selection this is
                // false; with no members and no selection it is also false.
                return !SelectedMembers.Any() && Selection != null;
            }
        }

        public DrillThroughOnMembersCriteriaEventArgs()
        {
        }

        public DrillThroughOnMembersCriteriaEventArgs(IEnumerable<Member> members)
        {
            Contract.RequiresNotNull(members, "members");
            // The members are copied into this instance's own list, so later changes to the
            // caller's collection do not affect it. An empty collection leaves no members and no
            // selection.
            this.selectedMembers.AddRange(members);
        }

        public DrillThroughOnMembersCriteriaEventArgs(SingleDimensionSelection selection)
        {
            Contract.RequiresNotNull(selection, "selection");
            this.selection = selection;
        }
    }
}
