using System;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Extensions;

namespace QuasaRia.Core.Repository.Folders
{
    /// <summary>
    /// Folder in a QuasaRia Repository
    /// </summary>
    [System.ComponentModel.Description("Folder")]
    public class RepositoryFolder : IRepositoryAttributes, IHasNameAndId
    {
        /// <summary>
        /// Name of this repository folder.  Unique within the parent repository folder.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Id of the parent folder, null if this is the root repository folder.
        /// </summary>
        public Guid? ParentId { get; set; }

        /// <summary>
        /// Parent folder, null if this is the root repository folder.
        /// </summary>
        public RepositoryFolder ParentFolder { get; set; }

        /// <summary>
        /// Id of this repository folder.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Returns full path of this object from the root repository folder.
        /// </summary>
        /// <returns>Full path to this report.</returns>
        public string FullPath()
        {
            // Recursive over ParentFolder, so the path is only as complete as the loaded parent
            // chain.
            string parentPath = ParentFolder?.FullPath();
            // Blank segments are skipped, so a root named "Root" with child "A" gives "Root/A",
            // and a blank root name gives just "A".
            return new[] {parentPath, Name}.JoinNonNullOrWhitespace("/");
        }

        /// <summary>
        /// The type of this repository folder.
        /// </summary>
        public FolderType FolderType { get; set; }

        /// <summary>
        /// True if this repository object is deleted.
        /// </summary>
        public bool Deleted { get; set; }

        /// <summary>
        /// Username of the user that deleted this object, null if not <see cref="Deleted"/>
        /// </summary>
        public string DeletedBy { get; set; }

        /// <summary>
        /// Date that this object was deleted, null if not <see cref="Deleted"/>
        /// </summary>
        public DateTime? DateDeleted { get; set; }

        /// <summary>
        /// Username of the user that last modified this repository folder.
        /// </summary>
        public string ModifiedBy { get; set; }

        /// <summary>
        /// Date this repository folder was last modified.
        /// </summary>
        public DateTime DateModified { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Version of this repository folder. Usually 1.  May be higher if the object was modified in data explorer outside the application.
        /// </summary>
        public int Version { get; set; } = 1;

        public string Description { get; set; }
    }
}
