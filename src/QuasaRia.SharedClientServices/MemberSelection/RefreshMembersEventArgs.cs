/*
 * Carries the options and outcome of one member refresh. Inactive-member exclusion, cache use and
 * cancellation go in. Member lists and any error come out, and HasError is true exactly when Error
 * is set.
 */
using System;
using QuasaRia.Core.Olap.Elements.Members;
using System.Collections.Generic;
using System.Threading;

namespace QuasaRia.SharedClientServices.MemberSelection
{
    public class RefreshMembersEventArgs : EventArgs
    {
        public ICollection<Member> MembersInDimension { get; set; } = new List<Member>();
        public ICollection<Member> CheckedMembers { get; set; } = new List<Member>();

        public bool ExcludeInactiveMembers { get; set; }

        public bool AllowReadCache { get; set; } = true;

        public CancellationToken CancellationToken { get; set; } = CancellationToken.None;

        public Exception Error { get; set; }

        public bool HasError => Error != null;
    }
}
