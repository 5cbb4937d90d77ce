using System;

namespace QuasaRia.Core.Repository.UserGroups
{
    /// <summary>
    /// The repository acting for itself: it passes every permission check.
    /// </summary>
    public class SystemUser : User
    {
        public SystemUser()
        {
            Id = new Guid("00000000-0000-0000-0000-000000000001");
            Name = "System";
        }
    }
}
