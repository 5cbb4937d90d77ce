using System;
using System.Collections.Generic;
using QuasaRia.Core.Repository.Providers.Security;

namespace QuasaRia.Core.Repository.UserGroups
{
    /// <summary>
    /// Walks up from a user or group through every group it belongs to, directly or through
    /// other groups, calling back once per group.
    /// </summary>
    public class GroupVisitor
    {
        public enum Traversal
        {
            Continue,
            Stop
        }

        /// <summary>
        /// Calls visit for each group above userGroupId (not for userGroupId itself), each group
        /// once even when reached by several paths; stops when visit returns Stop.
        /// </summary>
        public void VisitGroupTree(Guid userGroupId, Func<Guid, Traversal> visit, RepositorySecurityProvider securityProvider)
        {
            var visited = new HashSet<Guid> { userGroupId };
            var pending = new Queue<Guid>();
            pending.Enqueue(userGroupId);
            while (pending.Count > 0)
            {
                foreach (Guid groupId in securityProvider.GetGroupIds(pending.Dequeue()))
                {
                    if (!visited.Add(groupId))
                    {
                        continue;
                    }
                    if (visit(groupId) == Traversal.Stop)
                    {
                        return;
                    }
                    pending.Enqueue(groupId);
                }
            }
        }
    }
}
