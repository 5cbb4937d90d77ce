/*
 * Carries out repository object operations against the server's repository-objects API. Lookups,
 * deletes, history and imports each go through ApiProvider.Execute, which throws
 * ApiRepositoryException with a "RepositoryObjectsApi.*" label on failure. The server's descriptor
 * models are mapped into core RepositoryObjectDescriptor types. Get combines two steps: it fetches
 * a descriptor that includes the serialized text, then turns that JSON into the requested type
 * with the local Deserialize. Import goes the other way, mapping descriptors into save models
 * before sending them.
 */
using QuasaRia.Core.Repository.Providers;
using System;
using System.Collections.Generic;
using System.Data.Common;
using QuasaRia.Core.Repository;
using System.Linq;
using QuasaRia.Core.ApiClient.RepositoryObjects;
using QuasaRia.Core.ClassMappings;
using QuasaRia.Core.Serialization;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;
using QuasaRia.Core.Reports.Serialization;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Validation;

namespace QuasaRia.Core.ApiClient.Repository.Providers
{
    public class ApiRepositoryObjectProvider : ApiProvider, IRepositoryObjectProvider
    {
        private readonly QuasaRiaServerRepositoryObjectsApi repositoryObjectsApi;

        public ApiRepositoryObjectProvider(QuasaRiaServerRepositoryObjectsApi repositoryObjectsApi)
        {
            this.repositoryObjectsApi = repositoryObjectsApi;
        }

        public void CopyRepositoryObject(string path, string newPath, IRepositoryUser user)
        {
            throw new NotImplementedException();
        }

        public bool Delete(string path, IRepositoryUser user)
        {
            // Returns the server's boolean for the delete; the user argument is not sent.
            return Execute(() => repositoryObjectsApi.Delete(path), "RepositoryObjectsApi.Delete");

        }

        public void Delete(DbConnection connection, Guid guid, IRepositoryUser user, DbTransaction transaction = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A new GenericJsonSerializer is built for every call and handed to
        /// SerializedObject.Deserialize, which also fills in the validation messages.
        /// </summary>
        public T Deserialize<T>(string path, string name, string serializedObject, out IEnumerable<ValidationMessage> validationMessages) where T : IRepositoryObject
        {
            var serializer = new GenericJsonSerializer<T>();

            return SerializedObject.Deserialize(path, name, serializedObject, serializer, out validationMessages);
        }

        public IRepositoryObject Deserialize(string path, string name, string serializedObject, Type objectType, ISecurityInfo securityInfo, out IEnumerable<ValidationMessage> validationMessages)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<RepositoryObjectDescriptor> FindRepositoryObjectsByType(string type, bool includeSerializedObject)
        {
            // Each returned model is mapped on its own, and ToList runs those mappings before
            // returning.
            return Execute(() => repositoryObjectsApi.FindRepositoryObjectsByType(type, includeSerializedObject), "RepositoryObjectsApi.FindRepositoryObjectsByType").Select(x => x.Map<RepositoryObjectDescriptor>()).ToList();
        }

        /// <summary>
        /// Returns default(T), which is null for reference types, when the stored object has no
        /// serialized text. validationMessages starts out empty, so the out parameter is still set
        /// on that path.
        /// </summary>
        public T Get<T>(string path, IRepositoryUser user, out IEnumerable<ValidationMessage> validationMessages) where T : IRepositoryObject
        {
            T result = default(T);

            validationMessages = Enumerable.Empty<ValidationMessage>();

            // The true flag asks the server to include the serialized text; without it the check
            // below would see a blank value and return default(T).
            var repoObject = GetRepositoryObjectDescriptor( path, true);

            if (string.IsNullOrWhiteSpace(repoObject.SerializedObject) == false)
            {
                // The descriptor's Id string goes in the path position of Deserialize.
                result = Deserialize<T>(repoObject.Id.ToString(), repoObject.Name, repoObject.SerializedObject, out validationMessages);
            }

            return result;
        }

        public IEnumerable<T> GetAll<T>(string path, out IEnumerable<ValidationMessage> validationMessages, string propertyName = null, string propertyValue = null) where T : IRepositoryObject
        {
            throw new NotImplementedException();
        }

        public string GetPathByName<T>(string name, string repositoryFolderPath, IRepositoryUser user) where T : IRepositoryObject
        {
            throw new NotImplementedException();
        }

        public RepositoryObjectDescriptor GetRepositoryObjectDescriptor(string path, bool includeSerializedObject)
        {
            // Finds the object by full path and maps the server model to a core descriptor.
            return Execute(() => repositoryObjectsApi.GetRepositoryObjectDescriptor(path, includeSerializedObject), 
                           "RepositoryObjectsApi.GetRepositoryObjectDescriptor").Map<RepositoryObjectDescriptor>();
        }

        public RepositoryObjectDescriptor GetRepositoryObjectDescriptor(string parentFolderPath, string objectName, bool includeSerializedObject)
        {
            // Finds the object by parent folder path and object name instead of by full path.
            return Execute(() => repositoryObjectsApi.GetRepositoryObjectDescriptor(parentFolderPath, objectName, includeSerializedObject),
                           "RepositoryObjectsApi.GetRepositoryObjectDescriptor").Map<RepositoryObjectDescriptor>();
        }

        public IEnumerable<RepositoryObjectDescriptor> GetRepositoryObjectDescriptors(IEnumerable<string> paths, bool includeSerializedObject)
        {
            // Maps the whole returned collection in one Map call rather than element by element.
            return Execute(() => repositoryObjectsApi.GetRepositoryObjectDescriptors(paths, includeSerializedObject),
                           "RepositoryObjectsApi.GetRepositoryObjectDescriptors").Map<IEnumerable<RepositoryObjectDescriptor>>();
        }

        public int GetRepositoryObjectMaxVersion()
        {
            throw new NotImplementedException();
        }

        public ISerializer<T> GetSerializer<T>()
        {
            throw new NotImplementedException();
        }

        public ISerializer GetSerializer(Type objectType)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<RepositoryObjectDescriptor> History(string repositoryObjectId, IRepositoryUser user, bool includeSerializedObject, int version)
        {
            // The version and includeSerializedObject arguments are forwarded to the server
            // unchanged. A failure is labelled "RepositoryObjectsApi.GetRepositoryObjectHistory".
            return Execute(() => repositoryObjectsApi.History(repositoryObjectId, includeSerializedObject, version), "RepositoryObjectsApi.GetRepositoryObjectHistory").Map<IEnumerable<RepositoryObjectDescriptor>>();
        }

        public void Import(IEnumerable<RepositoryObjectDescriptor> objects, IRepositoryUser user)
        {
            // Descriptors are turned into SaveRepositoryObjectModel instances before the server
            // call. Unlike most methods here, the user argument is passed along with them.
            var importObjects = objects.Map<IEnumerable<SaveRepositoryObjectModel>>();

            Execute(() => repositoryObjectsApi.Import(importObjects, user), "RepositoryObjectsApi.Import");
        }

        public void MoveRepositoryObject(string path, string newPath, IRepositoryUser user)
        {
            throw new NotImplementedException();
        }

        public void RegisterDeserializer<T>(ISerializer<T> serializer)
        {
            throw new NotImplementedException();
        }

        public void RenameRepositoryObject(string path, string newName, IRepositoryUser user)
        {
            throw new NotImplementedException();
        }

        public void Save<T>(string path, T saveItem, IRepositoryUser user, string comments = null, bool logSave = true) where T : IRepositoryObject
        {
            throw new NotImplementedException();
        }

        public string Serialize<T>(T serializeItem)
        {
            throw new NotImplementedException();
        }

        public void UpdateLastAccessedDates(IEnumerable<string> ids)
        {
            throw new NotImplementedException();
        }
    }
}
