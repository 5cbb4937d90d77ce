using System;
using System.Collections.Generic;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Repository.Folders;

namespace QuasaRia.Core.Repository.Providers
{
    public abstract class RepositoryFolderProvider : IRepositoryFolderProvider
    {
        /// <summary>Lists all the folders (used for seeding the repository UI)</summary>
        public abstract ICollection<RepositoryFolder> All();

        public abstract RepositoryFolder Copy(string path, string newPath, IRepositoryUser user);

        public abstract RepositoryFolder Create(string parentFolderPath, string name, IRepositoryUser user, FolderType folderType = FolderType.UserFolder, string description = null, Guid? id = null);

        public abstract RepositoryFolder CreateFolderForNewUser(IRepositoryUser newUser, IRepositoryUser createdBy);

        public abstract bool DeleteFolder(string path, IRepositoryUser user);

        public abstract void Edit(string path, string name, string description, IRepositoryUser user);

        public abstract bool Exists(string parentFolderPath, string name);

        public abstract RepositoryFolder Get(string folderPath, IRepositoryUser user);

        public abstract RepositoryFolder Get(string parentFolderPath, string name, IRepositoryUser user);

        public abstract RepositoryFolder GetSpecialFolder(FolderType folderType);

        public virtual FolderContents ListContents(string path, IRepositoryUser user)
        {
            // Passes no property filter and leaves out serialized objects.
            return ListContents(path, user, null, null, false);
        }

        public abstract FolderContents ListContents(string path, IRepositoryUser user, string propertyName, string propertyValue, bool includeSerializedObject);

        public abstract void Move(string path, string newPath, IRepositoryUser user);

        public abstract void Rename(string path, string newName, IRepositoryUser user);

        /// <summary>
        /// When first implemented, database name files can have trailing and leading white space.
        /// This causes issues for file lookups in the orphan handler. This method will help us ensure
        /// that moving forward any new session files don't have this problem. If you're implementing
        /// new names for Folders or RepositoryObjects check if this has been set.
        /// </summary>
        protected virtual void CheckNameContract(string name)
        {
            // Null becomes null after trimming and fails the first check; "  a " passes the first
            // and fails the second. So names must be non-blank and already trimmed.
            var trimmed = name?.Trim();
            Contract.RequiresNotNullOrEmpty(trimmed, "name cannot be null, empty or just whitespace.");
            Contract.Requires<ArgumentException>(trimmed == name, "name cannot have leading or trailing whitespace.");
        }
    }
}
