using System;
using System.IO;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.IO;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.Core.Repository.Providers;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Core.Repository.FileSystem.Providers
{
    public class FileSystemRepositoryFolderProvider : RepositoryFolderProvider
    {
        /// <summary>
        /// The id and user are ignored and the returned folder has no id; only a directory is
        /// created, and it may already exist.
        /// </summary>
        public override RepositoryFolder Create(string parentFolderPath, string name, IRepositoryUser user, FolderType folderType = FolderType.NormalFolder, string description = null, Guid? id = null)
        {
            Contract.RequiresNotNullOrEmpty(parentFolderPath, "parentFolderPath");
            CheckNameContract(name);

            var folderPath = Path.Combine(parentFolderPath, name);
            var directory = IocContainer.Instance.Get<IDirectory>();
            directory.CreateDirectory(folderPath);

            return new RepositoryFolder { Name = name, FolderType = folderType, Description = description };
        }

        /// <summary>
        /// A missing folder counts as success; the folder is deleted with all its contents, and
        /// failures are logged and returned as false rather than thrown.
        /// </summary>
        public override bool DeleteFolder(string path, IRepositoryUser user)
        {
            Contract.RequiresNotNullOrEmpty(path, "path");

            bool success = true;

            try
            {
                IDirectory dir = IocContainer.Instance.Get<IDirectory>();
                if (dir.Exists(path))
                {
                    dir.Delete(path, recursive: true);
                }
            }
            catch (Exception ex)
            {
                IocContainer.Instance
                    .Get<ILogger<FileSystemRepositoryFolderProvider>>()
                    .LogError(ex, "Failed to delete folder: {FolderPath}", path);
                success = false;
            }

            return success;
        }
    }
}
