/*
 * Reads, saves, imports, moves, copies, renames and deletes repository objects through the server
 * API, mostly by building query strings or small anonymous bodies. Saving serializes the object,
 * wraps it in a SerializedObject envelope and sends it through Import, which compresses large
 * payloads before the PUT. A per-type serializer map, filled in the constructor, picks the
 * serializer for both Serialize and Deserialize, with a generic JSON serializer for any other
 * type.
 */
using System;
using System.Collections.Generic;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Playlists.Results.Serialization;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Serialization;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.UserGroups;
using QuasaRia.Core.Serialization;
using QuasaRia.Core.Settings;
using QuasaRia.Core.Validation;

namespace QuasaRia.Core.ApiClient.RepositoryObjects
{
    public class QuasaRiaServerRepositoryObjectsApi : QuasaRiaServerControllerApi
    {
        private const string BaseUri = "Api/RepositoryObjects/";
        
        private const string DeleteObjectUri = "Api/RepositoryObjects/";
        private const string RenameObjectUri = "Api/RepositoryObjects/Rename";
        private const string MoveObjectUri = "Api/RepositoryObjects/Move";
        private const string CopyObjectUri = "Api/RepositoryObjects/Copy";
        private const string SaveObjectUri = "Api/RepositoryObjects/Save";
        private const string GetRepositoryObjectUri = "Api/RepositoryObjects/RepositoryObject";
        private const string GetRepositoryObjectByNameAndPathUri = "Api/RepositoryObjects/RepositoryObjectByNameAndPath";
        private const string GetRepositoryObjectsUri = "Api/RepositoryObjects/RepositoryObjects";
        private const string ImportUrl = "Api/RepositoryObjects/Import";
        private const string ImportContentUrl = "Api/RepositoryObjects/ImportContent";
        private const string UpdateLastAccessedDateUrl = "Api/RepositoryObjects/UpdateLastAccessedDates";
        private const string HistoryUrl = "Api/RepositoryObjects/History";
        private const string FindRepositoryObjectsByTypeUrl = "Api/RepositoryObjects/FindRepositoryObjectsByType";

        /// <summary>
        /// Keys are exact types from typeof(T); each value is an ISerializer of that same T, stored
        /// as object because the generic argument differs per entry.
        /// </summary>
        private readonly Dictionary<Type, object> serializers = new Dictionary<Type, object>();
        
        public QuasaRiaServerRepositoryObjectsApi(QuasaRiaServerApiConnection apiConnection) : base(apiConnection)
        {
            // Each registration is stored under the serializer's own generic argument, so only a
            // lookup with exactly that T uses it.
            RegisterDeserializer(new OlapReportSerializer());
            RegisterDeserializer(new PlaylistItemResultSerializer());
        }
        
        public QuasaRiaServerApiResult<bool> Delete(string path)
        {
            // The path is appended unescaped, so any reserved characters in it must already be
            // encoded by the caller.
            var url = "Api/RepositoryObjects/?path="+path;
            return this.ApiDelete(url);
        }
        
        public QuasaRiaServerApiResult<RepositoryObjectDescriptorModel> GetRepositoryObjectDescriptor(string path, bool includeSerializedObject)
        {
            // The flag is written as "True" or "False".
            var url = GetRepositoryObjectUri + "?path=" + path + "&includeSerializedObject=" + includeSerializedObject;
            return ApiGet<RepositoryObjectDescriptorModel>(url);
        }

        public QuasaRiaServerApiResult<RepositoryObjectDescriptorModel> GetRepositoryObjectDescriptor(string parentFolderPath, string objectName, bool includeSerializedObject)
        {
            // The result of TryParse is not used; when parentFolderPath is not a Guid,
            // parentFolder stays Guid.Empty and that value is sent.
            Guid.TryParse(parentFolderPath, out var parentFolder);
            // A null objectName becomes an empty string before escaping.
            var url = GetRepositoryObjectByNameAndPathUri + $"?parentFolder={parentFolder}&objectName={Uri.EscapeDataString(objectName ?? string.Empty)}&includeSerializedObject={includeSerializedObject}";
            return ApiGet<RepositoryObjectDescriptorModel>(url);
        }

        public QuasaRiaServerApiResult<IEnumerable<RepositoryObjectDescriptorModel>> GetRepositoryObjectDescriptors(IEnumerable<string> paths, bool includeSerializedObject)
        {
            // Each path becomes a repeated parameter, so paths a and b give
            // "?paths=a&paths=b&includeSerializedObject=False" when the flag is false.
            var url = "?paths=" + paths.JoinNonNullOrWhitespace("&paths=") + "&includeSerializedObject=" + includeSerializedObject;
            return ApiGet<IEnumerable<RepositoryObjectDescriptorModel>>(GetRepositoryObjectsUri + url);
        }

        public QuasaRiaServerApiResult<NullApiResult> RenameRepositoryObject(string path, string newName)
        {
            // The anonymous type's member names, path and newName, become the body's field names.
            var model = new {path, newName};
            return ApiPut<NullApiResult>(RenameObjectUri, model);
        }

        public QuasaRiaServerApiResult<NullApiResult> Import(IEnumerable<SaveRepositoryObjectModel> objects, IRepositoryUser user)
        {
            // The threshold comes from app settings, with 1000 passed as the fallback.
            var minimumCompressionSize = IocContainer.Instance
                .Get<IAppSettings>().Get("SaveObjectCompressionMinimumSize", 1000);
            // The models are changed in place. The sequence is enumerated here and again when the
            // body is serialized, so it must yield the same instances both times for these changes
            // to be sent.
            foreach (var saveRepositoryObjectModel in objects)
            {
                byte[] compressedSerializedObject = new byte[0];
                int usedCompressionScheme = 0;
                // Length is read without a null check, so each SerializedObject must be non-null.
                // With threshold 1000, a length of 999 is sent as text and a length of 1000 is
                // compressed.
                if (saveRepositoryObjectModel.SerializedObject.Length >= minimumCompressionSize)
                {
                    compressedSerializedObject = SerializedObject.Compress(saveRepositoryObjectModel.SerializedObject, usedCompressionScheme);
                    // Clearing the text after compressing keeps the payload from being sent twice.
                    saveRepositoryObjectModel.SerializedObject = string.Empty;
                }

                saveRepositoryObjectModel.CompressedSerializedObject = compressedSerializedObject;
                // usedCompressionScheme is passed to Compress by value and never reassigned, so
                // scheme 0 is recorded in every case.
                saveRepositoryObjectModel.CompressionScheme = usedCompressionScheme;
            }
            QuasaRiaServerApiResult<NullApiResult> result = null;
            // A null user is not a SystemUser, so Save, which passes null, always goes to the
            // Import endpoint.
            if (user is SystemUser)
            {
                result = ApiPut<NullApiResult>(ImportContentUrl, objects);
            }
            else
            {
                result = ApiPut<NullApiResult>(ImportUrl, objects);
            }

            return result;
        }
        
        /// <summary>
        /// Saves one object (new or a new version) into the folder with the given id, through
        /// <see cref="Import"/>.
        /// </summary>
        public QuasaRiaServerApiResult<NullApiResult> Save<T>(string parentFolderId, T saveItem, string comments = null)
            where T : IRepositoryObject
        {
            // The runtime type's full name and the simple name of its assembly are stored beside
            // the payload; Path carries the parent folder id.
            var model = new SaveRepositoryObjectModel
            {
                Id = saveItem.Id.ToString(),
                Name = saveItem.Name,
                Path = parentFolderId,
                ObjectTypeFullName = saveItem.GetType().FullName,
                ObjectTypeAssembly = saveItem.GetType().Assembly.GetName().Name,
                SerializedObject = Serialize(saveItem),
                Comments = comments
            };
            return Import(new[] { model }, null);
        }

        public QuasaRiaServerApiResult<IEnumerable<RepositoryObjectDescriptorModel>> History(string path, bool includeSerializedObject, int version)
        {
            // All three values go in the query string, with the flag written as "True" or "False".
            var url = HistoryUrl + "?path=" + path + "&includeSerializedObject=" + includeSerializedObject + "&version=" + version;
            return ApiGet<IEnumerable<RepositoryObjectDescriptorModel>>(url);
        }

        public QuasaRiaServerApiResult<NullApiResult> UpdateLastAccessedDates(IEnumerable<string> ids)
        {
            // The ids are sent as the POST body rather than in the URL.
            return ApiPost<NullApiResult>(UpdateLastAccessedDateUrl, ids);
        }

        public T Deserialize<T>(string id, string name, string serializedObject, out IEnumerable<ValidationMessage> validationMessages)
            where T : IRepositoryObject
        {
            var deserializer = GetSerializer<T>();
            // The serializer chosen for T is handed to SerializedObject.Deserialize.
            return SerializedObject.Deserialize<T>(id, name, serializedObject, deserializer, out validationMessages);
        }

        public string Serialize<T>(T serializeItem)
        {
            var serializer = GetSerializer<T>();
            var serializedObject = new SerializedObject();
            // The serialized output becomes the envelope's WrappedObject, and the envelope is then
            // serialized as JSON in turn. The result is therefore JSON that contains the inner
            // serializer's output as one value.
            serializedObject.WrappedObject = serializer.Serialize(serializeItem);
            var genericSerializer = new GenericJsonSerializer<SerializedObject>();
            return genericSerializer.Serialize(serializedObject);
        }

        public QuasaRiaServerApiResult<NullApiResult> Move(string path, string newParentFolder)
        {
            var model = new { path, newParentFolder };
            // Move is sent with PUT, while Copy below uses POST with the same body shape.
            return ApiPut<NullApiResult>(MoveObjectUri, model);
        }
        
        public QuasaRiaServerApiResult<NullApiResult> Copy(string path, string newParentFolder)
        {
            var model = new { path, newParentFolder };
            return ApiPost<NullApiResult>(CopyObjectUri, model);
        }
        
        /// <summary>
        /// Finds repository objects by type and returns back a list of <see cref="RepositoryObjectDescriptorModel"/>
        /// </summary>
        /// <param name="type">Fully qualified type name to search for when querying for objects</param>
        /// <param name="includeSerializedObject">Include the raw serialized value for the object?</param>
        /// <returns>List of repository objects</returns>
        public QuasaRiaServerApiResult<List<RepositoryObjectDescriptorModel>> FindRepositoryObjectsByType(string type, bool includeSerializedObject)
        {
            // The type name is inserted without escaping.
            var url = $"?type={type}&includeSerializedObject={includeSerializedObject}";
            return ApiGet<List<RepositoryObjectDescriptorModel>>(FindRepositoryObjectsByTypeUrl + url);
        }

        private void RegisterDeserializer<T>(ISerializer<T> serializer)
        {
            // Indexer assignment replaces an earlier entry for the same type instead of throwing
            // as Add would.
            serializers[typeof(T)] = serializer;
        }

        public ISerializer<T> GetSerializer<T>()
        {
            ISerializer<T> serializer;
            // Only an exact match on typeof(T) finds a registered serializer.
            if (serializers.TryGetValue(typeof(T), out var genericSerializer))
            {
                serializer = (ISerializer<T>) genericSerializer;
            }
            else
            {
                // A new generic serializer is created on every miss; it is not stored in the map.
                serializer = new GenericJsonSerializer<T>();
            }
            return serializer;
        }
    }
}
