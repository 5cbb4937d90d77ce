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
        /// <summary>
        /// A missing file counts as success; I/O errors are logged and give false.
        /// </summary>
        public override bool Delete(string path, IRepositoryUser user)
        {
            Contract.RequiresNotNullOrEmpty(path, "path");

            bool success = true;

            try
            {
                IFile file = IocContainer.Instance.Get<IFile>();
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

        /// <summary>
        /// A missing file gives default(T) with no messages; otherwise the file holds a
        /// SerializedObject wrapper, and messages from both deserialization passes are returned.
        /// </summary>
        public override T Get<T>(string path, IRepositoryUser user, out IEnumerable<ValidationMessage> validationMessages)
        {
            Contract.RequiresNotNullOrEmpty(path, "path");
            T returnValue = default(T);

            var messages = new List<ValidationMessage>();

            var file = IocContainer.Instance.Get<IFile>();
            if (file.Exists(path))
            {
                var jsonText = file.ReadAllText(path);
                var serializedObjectSerializer = new GenericJsonSerializer<SerializedObject>();
                var serializedObject = serializedObjectSerializer.Deserialize(jsonText, out var jsonMessages);
                messages.AddRange(jsonMessages);

                // The wrapper is validated before its inner payload is deserialized.
                serializedObject.Validate();

                var serializer = GetSerializer<T>();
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
            CheckNameContract(saveItem.Name);

            var directPath = Path.GetDirectoryName(path);
            // A bare file name has no directory part, so no directory is created for it.
            if (!string.IsNullOrWhiteSpace(directPath))
            {
                var directory = IocContainer.Instance.Get<IDirectory>();
                directory.CreateDirectory(directPath);
            }

            var serializer = GetSerializer<T>();
            // Both the inner and the wrapper serializers are set for backward compatibility so
            // files stay readable by older readers.
            GenericJsonSerializer<T>.EnsureBackwardsCompatibility(serializer);
            var serializedObject = new SerializedObject();
            serializedObject.WrappedObject = serializer.Serialize(saveItem);

            var jsonSerializer = new GenericJsonSerializer<SerializedObject>();
            GenericJsonSerializer<SerializedObject>.EnsureBackwardsCompatibility(jsonSerializer);
            var jsonObject = jsonSerializer.Serialize(serializedObject);

            var file = IocContainer.Instance.Get<IFile>();
            // The existing file is deleted before writing, so a failed write leaves no file at all
            // rather than the old one.
            if (file.Exists(path))
            {
                file.Delete(path);
            }
            file.WriteAllText(path, jsonObject);
        }
    }
}
