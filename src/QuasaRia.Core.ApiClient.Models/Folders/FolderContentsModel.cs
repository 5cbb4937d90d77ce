/*
 * Carries the listing of one folder: its path, name and description, plus its child folders and
 * the descriptors of its repository objects.
 */
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;

namespace QuasaRia.Core.ApiClient.Models.Folders
{
    public class FolderContentsModel
    {
        public string Path { get; set; }
        public string FolderName { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Both collections start as empty sequences rather than null.
        /// </summary>
        public IEnumerable<RepositoryFolderModel> Folders { get; set; } = Enumerable.Empty<RepositoryFolderModel>();
        public IEnumerable<RepositoryObjectDescriptorModel> RepositoryObjects { get; set; } = Enumerable.Empty<RepositoryObjectDescriptorModel>();
    }
}
