/*
 * Describes a repository folder as the API client exchanges it. It holds audit fields for deletion
 * and modification, permission flags through IHasPermissions, and a link to its parent folder.
 * FullPath builds a slash-separated path from that parent chain.
 */
using QuasaRia.Core.ApiClient.Models.Permissions;
using QuasaRia.Core.ClassMappings;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.Folders;
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace QuasaRia.Core.ApiClient.Models.Folders
{
    [Description("Folder")]
    public class RepositoryFolderModel : IRepositoryAttributes, IHasPermissions
    {
        /// <summary>
        /// Each new instance gets a fresh Guid, so a folder built on the client has an identity at
        /// once. A value read from JSON replaces it.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public Guid? ParentId { get; set; }
        /// <summary>
        /// FullPath follows only this reference, never ParentId, so the path covers only as many
        /// ancestors as are loaded here.
        /// </summary>
        public RepositoryFolderModel ParentFolder { get; set; }
        public FolderType FolderType { get; set; }
        public bool Deleted { get; set; }
        public string DeletedBy { get; set; }
        public DateTime? DateDeleted { get; set; }
        public string ModifiedBy { get; set; }

        public DateTime DateModified { get; set; } = DateTime.UtcNow;
        public int Version { get; set; } = 1;
        public string Description { get; set; }
        public bool CanModify { get; set; }
        public bool CanChangePermissions { get; set; }
        public bool IsSpecial { get; set; }

        public string FullPath()
        {
            // This recurses up the chain before Name is added, so the root's name comes first.
            // Example: parent "Reports" and Name "Sales" gives "Reports/Sales". With no
            // ParentFolder, parentPath is null.
            var parentPath = this.ParentFolder?.FullPath();
            return new[]
            {
                parentPath,
                Name
            }.JoinNonNullOrWhitespace("/");
        }
    }
}
