using QuasaRia.Core.Contracts;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Repository.Folders
{
    /// <summary>
    /// A container for the sub-5olders and <see cref="RepositoryObjectDescriptor"/>s in a <see cref="RepositoryFolder"/>.
    /// </summary>
    public class FolderContents
    {
        /// <summary>
        /// Path to the repository folder.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// The name of the repository folder.
        /// </summary>
        public string FolderName { get; set; }

        /// <summary>
        /// The description of the repository folder.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The subfolders of the repository folder.
        /// </summary>
        public IEnumerable<RepositoryFolder> Folders { get; private set; }

        /// <summary>
        /// The repository objects of the repository folder.
        /// </summary>
        public IEnumerable<RepositoryObjectDescriptor> RepositoryObjects { get; private set; }

        /// <summary>
        /// True if this folder contents is empty.
        /// </summary>
        public bool IsEmpty => !Folders.Any() && !RepositoryObjects.Any();

        /// <summary>
        /// Creates a new folder contents.
        /// </summary>
        /// <param name="folders">Subfolders of the repository folder.</param>
        /// <param name="repositoryObjects">Repository objects of the repository folder.</param>
        public FolderContents(IEnumerable<RepositoryFolder> folders, IEnumerable<RepositoryObjectDescriptor> repositoryObjects)
        {
            // Null collections are rejected so IsEmpty can enumerate without null checks.
            Contract.RequiresNotNull(folders, nameof(folders));
            Contract.RequiresNotNull(repositoryObjects, nameof(repositoryObjects));

            Folders = folders;
            RepositoryObjects = repositoryObjects;
        }
    }
}
