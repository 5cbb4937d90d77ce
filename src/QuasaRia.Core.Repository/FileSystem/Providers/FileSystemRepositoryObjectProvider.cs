/*
 * Stores repository objects as JSON files, one file per object at the object's path. Save
 * serializes the item with its type's serializer, wraps that text in a SerializedObject and
 * serializes the wrapper again before writing. Get reads the file and undoes both layers in
 * reverse order, collecting validation messages from each. GetAll, rename, move and copy work on
 * the files directly, while descriptors, versions, history and import throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.IO;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Reports.Serialization;
using QuasaRia.Core.Repository.Providers;
using QuasaRia.Core.Serialization;
using QuasaRia.Core.Validation;

namespace QuasaRia.Core.Repository.FileSystem.Providers
{
    public class FileSystemRepositoryObjectProvider : RepositoryObjectProvider
    {
        public override bool Delete(string path, IRepositoryUser user)
        {
            Contract.RequiresNotNullOrEmpty(path, "path");

            bool success = true;

            try
            {
                IFile file = IocContainer.Instance.Get<IFile>();
                // Deleting a file that is not there succeeds. A failure is logged through
                // IOldLogger with the exception message and reported as false rather than thrown.
                if (file.Exists(path))
                {
                    file.Delete(path);
                }
            }
            catch (Exception ex)
            {
                IocContainer.Instance.Get<IOldLogger>().Error<FileSystemRepositoryObjectProvider>(ex.Message, ex);
                success = false;
            }

            return success;
        }

        public override T Get<T>(string path, IRepositoryUser user, out IEnumerable<ValidationMessage> validationMessages)
        {
            Contract.RequiresNotNullOrEmpty(path, "path");
            T returnValue = default(T);

            var messages = new List<ValidationMessage>();

            var file = IocContainer.Instance.Get<IFile>();
            // A missing file is not an error: the result is default(T), which is null for
            // reference types, with an empty message list.
            if (file.Exists(path))
            {
                var jsonText = file.ReadAllText(path);
                var serializedObjectSerializer = new GenericJsonSerializer<SerializedObject>();
                var serializedObject = serializedObjectSerializer.Deserialize(jsonText, out var jsonMessages);
                messages.AddRange(jsonMessages);

                // The wrapper is validated after its JSON messages are recorded and before its
                // WrappedObject is handed to the type's serializer.
                serializedObject.Validate();

                var serializer = GetSerializer<T>();
                // The jsonMessages variable is reused for the inner result, so the messages from
                // both stages end up in one list, wrapper messages first.
                returnValue = serializer.Deserialize(serializedObject.WrappedObject, out jsonMessages);
                messages.AddRange(jsonMessages);
            }

            validationMessages = messages;

            return returnValue;
        }

        public override void Save<T>(string path, T saveItem, IRepositoryUser user, string comments = null, bool logSave = true)
        {
            Contract.RequiresNotNullOrEmpty(path, "path");
            Contract.RequiresNotNull(saveItem, "saveItem");
            // user, comments and logSave are not used. The item's Name is checked even though the
            // file name comes from path, so the two can differ.
            CheckNameContract(saveItem.Name);

            var directPath = Path.GetDirectoryName(path);
            // A bare file name such as report.json has an empty directory part, so no directory is
            // created and the file is written relative to the current directory.
            if (!string.IsNullOrWhiteSpace(directPath))
            {
                var directory = IocContainer.Instance.Get<IDirectory>();
                directory.CreateDirectory(directPath);
            }

            var serializer = GetSerializer<T>();
            // Each serializer goes through EnsureBackwardsCompatibility before it serializes:
            // first the T serializer for the inner text, then the SerializedObject serializer for
            // the file content.
            GenericJsonSerializer<T>.EnsureBackwardsCompatibility(serializer);
            var serializedObject = new SerializedObject();
            serializedObject.WrappedObject = serializer.Serialize(saveItem);

            var jsonSerializer = new GenericJsonSerializer<SerializedObject>();
            GenericJsonSerializer<SerializedObject>.EnsureBackwardsCompatibility(jsonSerializer);
            var jsonObject = jsonSerializer.Serialize(serializedObject);

            var file = IocContainer.Instance.Get<IFile>();
            // An existing file is deleted and then written again, so its previous content is
            // replaced as a whole rather than merged.
            if (file.Exists(path))
            {
                file.Delete(path);
            }
            file.WriteAllText(path, jsonObject);
        }

        /// <summary>
        /// An object's path is its file: the folder path joined with its name.
        /// </summary>
        public override string GetPathByName<T>(string name, string repositoryFolderPath, IRepositoryUser user)
        {
            return Path.Combine(repositoryFolderPath, name);
        }

        /// <summary>
        /// Every file directly in the folder, read as T; property filters are not supported.
        /// </summary>
        public override IEnumerable<T> GetAll<T>(string path, out IEnumerable<ValidationMessage> validationMessages, string propertyName = null, string propertyValue = null)
        {
            var items = new List<T>();
            var messages = new List<ValidationMessage>();
            var directory = IocContainer.Instance.Get<IDirectory>();
            if (directory.Exists(path))
            {
                foreach (var filePath in directory.GetFiles(path))
                {
                    // Only files directly in the folder are read, each with a null user. A missing
                    // folder yields an empty list, and propertyName and propertyValue are ignored.
                    items.Add(Get<T>(filePath, null, out var fileMessages));
                    messages.AddRange(fileMessages);
                }
            }
            validationMessages = messages;
            return items;
        }

        public override void RenameRepositoryObject(string path, string newName, IRepositoryUser user)
        {
            CheckNameContract(newName);
            // Only the file name changes: C:\r\a.json renamed to b.json becomes C:\r\b.json, and
            // the Name stored inside the JSON stays as it was saved.
            IocContainer.Instance.Get<IFile>().Move(path, Path.Combine(Path.GetDirectoryName(path), newName));
        }

        /// <summary>
        /// Moves the file into the folder newPath, keeping its name.
        /// </summary>
        public override void MoveRepositoryObject(string path, string newPath, IRepositoryUser user)
        {
            IocContainer.Instance.Get<IFile>().Move(path, Path.Combine(newPath, Path.GetFileName(path)));
        }

        /// <summary>
        /// Copies the file into the folder newPath, keeping its name.
        /// </summary>
        public override void CopyRepositoryObject(string path, string newPath, IRepositoryUser user)
        {
            IocContainer.Instance.Get<IFile>().Copy(path, Path.Combine(newPath, Path.GetFileName(path)));
        }

        /// <summary>
        /// Each of these overrides only throws, whatever the arguments.
        /// </summary>
        public override IEnumerable<RepositoryObjectDescriptor> History(string path, IRepositoryUser user, bool includeSerializedObject, int version) => throw Unsupported("History");

        public override RepositoryObjectDescriptor GetRepositoryObjectDescriptor(string path, bool includeSerializedObject) => throw Unsupported("Descriptors");

        public override RepositoryObjectDescriptor GetRepositoryObjectDescriptor(string parentFolderPath, string objectName, bool includeSerializedObject) => throw Unsupported("Descriptors");

        public override IEnumerable<RepositoryObjectDescriptor> GetRepositoryObjectDescriptors(IEnumerable<string> paths, bool includeSerializedObject) => throw Unsupported("Descriptors");

        public override int GetRepositoryObjectMaxVersion() => throw Unsupported("Versions");

        public override IEnumerable<RepositoryObjectDescriptor> FindRepositoryObjectsByType(string type, bool includeSerializedObject) => throw Unsupported("Descriptors");

        public override void Import(IEnumerable<RepositoryObjectDescriptor> objects, IRepositoryUser user) => throw Unsupported("Import");

        public override void UpdateLastAccessedDates(IEnumerable<string> ids) => throw Unsupported("Last Accessed Dates");

        /// <summary>
        /// Files carry no descriptors, versions or history: calls on them fail loudly, as the
        /// repository's own unsupported providers do.
        /// </summary>
        private static NotSupportedException Unsupported(string feature)
        {
            return new NotSupportedException("FileSystemRepository does not support " + feature + ".");
        }
    }
}
