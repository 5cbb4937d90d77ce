using System;

namespace QuasaRia.Core.Repository.UserGroups
{
    /// <summary>
    /// The repository acting for itself: it passes every permission check.
    /// </summary>
    public class SystemUser : User
    {
        private const string ImportUserName = "QuasaRia Import";

        public SystemUser()
        {
            Id = new Guid("00000000-0000-0000-0000-000000000001");
            Name = "System";
        }

        /// <summary>
        /// True once SetQuasaRiaImportUserIdentifier has marked this user as the import user.
        /// </summary>
        public bool IsQuasaRiaImportUserIdentifier => Name == ImportUserName;

        /// <summary>
        /// Marks this user as the import user, so what an import writes names it as the modifier.
        /// </summary>
        public void SetQuasaRiaImportUserIdentifier()
        {
            Name = ImportUserName;
        }
    }
}
