/*
 * Maps repository folders onto directories on disk: a folder path is a file-system path, and a
 * folder is known only by its existence and its last path segment. Each call resolves IDirectory
 * or IFile from IocContainer at the moment it runs rather than holding one, so it uses whatever
 * the container returns then. Operations that need stored ids, types, descriptions or per-user
 * folders throw NotSupportedException through Unsupported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        public override RepositoryFolder Create(string parentFolderPath, string name, IRepositoryUser user, FolderType folderType = FolderType.NormalFolder, string description = null, Guid? id = null)
        {
            Contract.RequiresNotNullOrEmpty(parentFolderPath, "parentFolderPath");
            CheckNameContract(name);

            // Only the directory is written, so FolderType, description and id are not kept. The
            // returned folder just echoes the arguments, and Get will later report the folder as a
            // NormalFolder.
            var folderPath = Path.Combine(parentFolderPath, name);
            var directory = IocContainer.Instance.Get<IDirectory>();
            directory.CreateDirectory(folderPath);

            return new RepositoryFolder { Name = name, FolderType = folderType, Description = description };
        }

        public override bool DeleteFolder(string path, IRepositoryUser user)
        {
            Contract.RequiresNotNullOrEmpty(path, "path");

            bool success = true;

            try
            {
                IDirectory dir = IocContainer.Instance.Get<IDirectory>();
                // A missing directory counts as success, and recursive: true removes everything
                // beneath it. Any exception is logged with the path and turned into a false result
                // instead of propagating.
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

        public override bool Exists(string parentFolderPath, string name)
        {
            // There is no contract check here: the parts go straight to Path.Combine, which throws
            // ArgumentNullException for a null part.
            return IocContainer.Instance.Get<IDirectory>().Exists(Path.Combine(parentFolderPath, name));
        }

        /// <summary>
        /// The folder at the path, or null when there is no such directory.
        /// </summary>
        public override RepositoryFolder Get(string folderPath, IRepositoryUser user)
        {
            // The name is the last path segment, so C:\r\Sales gives Sales, but a path ending in a
            // separator, such as C:\r\Sales\, gives an empty name.
            return IocContainer.Instance.Get<IDirectory>().Exists(folderPath)
                ? new RepositoryFolder { Name = Path.GetFileName(folderPath), FolderType = FolderType.NormalFolder }
                : null;
        }

        public override RepositoryFolder Get(string parentFolderPath, string name, IRepositoryUser user)
        {
            return Get(Path.Combine(parentFolderPath, name), user);
        }

        /// <summary>
        /// The sub-directories and files directly in the folder; files are listed by name and
        /// path only, with their content when includeSerializedObject is set.
        /// </summary>
        public override FolderContents ListContents(string path, IRepositoryUser user, string propertyName, string propertyValue, bool includeSerializedObject)
        {
            var directory = IocContainer.Instance.Get<IDirectory>();
            var file = IocContainer.Instance.Get<IFile>();
            // propertyName and propertyValue are not used. Each sub-directory goes through Get,
            // which checks that it exists again. A file's content is read as whole text only when
            // includeSerializedObject is true.
            var folders = directory.GetDirectories(path).Select(d => Get(d, user)).ToList();
            var objects = directory.GetFiles(path).Select(f => new RepositoryObjectDescriptor
            {
                Name = Path.GetFileName(f),
                SerializedObject = includeSerializedObject ? file.ReadAllText(f) : null
            }).ToList();
            return new FolderContents(folders, objects) { Path = path, FolderName = Path.GetFileName(path) };
        }

        public override void Rename(string path, string newName, IRepositoryUser user)
        {
            CheckNameContract(newName);
            // This goes straight to System.IO.Directory rather than the container's IDirectory.
            // The folder keeps its parent: renaming C:\r\Old to New gives C:\r\New, and
            // Directory.Move throws IOException if that target already exists.
            System.IO.Directory.Move(path, Path.Combine(Path.GetDirectoryName(path), newName));
        }

        /// <summary>
        /// Moves the folder into the folder newPath, keeping its name.
        /// </summary>
        public override void Move(string path, string newPath, IRepositoryUser user)
        {
            // This also calls System.IO.Directory directly. Moving C:\r\a with newPath C:\r\b
            // gives C:\r\b\a, so newPath is the destination parent, not the new full path.
            System.IO.Directory.Move(path, Path.Combine(newPath, Path.GetFileName(path)));
        }

        /// <summary>
        /// These five overrides do nothing but throw, whatever the arguments.
        /// </summary>
        public override RepositoryFolder Copy(string path, string newPath, IRepositoryUser user) => throw Unsupported("copying folders");

        public override RepositoryFolder CreateFolderForNewUser(IRepositoryUser newUser, IRepositoryUser createdBy) => throw Unsupported("user folders");

        public override void Edit(string path, string name, string description, IRepositoryUser user) => throw Unsupported("folder descriptions");

        public override RepositoryFolder GetSpecialFolder(FolderType folderType) => throw Unsupported("special folders");

        public override ICollection<RepositoryFolder> All() => throw Unsupported("listing all folders");

        /// <summary>
        /// Directories carry no ids, types or descriptions: calls that need them fail loudly, as
        /// the repository's own unsupported providers do.
        /// </summary>
        private static NotSupportedException Unsupported(string feature)
        {
            return new NotSupportedException("FileSystemRepository does not support " + feature + ".");
        }
    }
}
