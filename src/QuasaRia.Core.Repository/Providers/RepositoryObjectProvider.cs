/*
 * Base for repository object storage: derived classes supply the storage operations (get, save,
 * delete, history, rename, move, copy, import, last-accessed dates), and this class supplies the
 * serialization they share. Serializers are kept per type in a dictionary filled by
 * RegisterDeserializer, and a lookup that finds nothing falls back to a GenericJsonSerializer.
 * Both Deserialize methods pick a serializer this way and pass it to SerializedObject.Deserialize.
 * Serialize goes the other way: it wraps the object's serialized text in a SerializedObject and
 * serializes that wrapper. A serializer must be registered before a type is first looked up, or
 * that lookup gets the JSON fallback.
 */
using System;
using System.Collections.Generic;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Reports.Serialization;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Serialization;
using QuasaRia.Core.Validation;

namespace QuasaRia.Core.Repository.Providers
{
    public abstract class RepositoryObjectProvider : IRepositoryObjectProvider
    {
        /// <summary>
        /// Keyed by the handled type; values are stored as object because ISerializer&lt;T&gt; is a
        /// different type for each T, and GetSerializer casts them back.
        /// </summary>
        private Dictionary<Type, object> serializers = new Dictionary<Type, object>();

        public abstract string GetPathByName<T>(string name, string repositoryFolderPath, IRepositoryUser user)
            where T : IRepositoryObject;

        public abstract T Get<T>(string path, IRepositoryUser user, out IEnumerable<ValidationMessage> validationMessages) where T : IRepositoryObject;

        public abstract IEnumerable<T> GetAll<T>(string path, out IEnumerable<ValidationMessage> validationMessages, string propertyName = null, string propertyValue = null) where T : IRepositoryObject;

        public abstract void Save<T>(string path, T saveItem, IRepositoryUser user, string comments = null, bool logSave = true) where T : IRepositoryObject;

        public abstract bool Delete(string path, IRepositoryUser user);

        public abstract IEnumerable<RepositoryObjectDescriptor> History(string path, IRepositoryUser user, bool includeSerializedObject, int version);

        public abstract RepositoryObjectDescriptor GetRepositoryObjectDescriptor(string path, bool includeSerializedObject);

        public abstract RepositoryObjectDescriptor GetRepositoryObjectDescriptor(string parentFolderPath, string objectName, bool includeSerializedObject);

        public abstract IEnumerable<RepositoryObjectDescriptor> GetRepositoryObjectDescriptors(IEnumerable<string> paths,
            bool includeSerializedObject);

        public abstract int GetRepositoryObjectMaxVersion();

        public abstract IEnumerable<RepositoryObjectDescriptor> FindRepositoryObjectsByType(string type, bool includeSerializedObject);

        public abstract void RenameRepositoryObject(string path, string newName, IRepositoryUser user);

        public abstract void MoveRepositoryObject(string path, string newPath, IRepositoryUser user);

        public abstract void CopyRepositoryObject(string path, string newPath, IRepositoryUser user);

        public abstract void Import(IEnumerable<RepositoryObjectDescriptor> objects, IRepositoryUser user);

        public void RegisterDeserializer<T>(ISerializer<T> serializer)
        {
            // Indexer assignment rather than Add, so registering a second serializer for the same
            // type replaces the first instead of throwing.
            serializers[typeof (T)] = serializer;
        }

        public ISerializer<T> GetSerializer<T>()
        {
            object serializer;
            if (!serializers.TryGetValue(typeof (T), out serializer))
            {
                // A new fallback instance is made on every call; it is not stored in the
                // dictionary, so later registration for T still takes effect.
                return new GenericJsonSerializer<T>();
            }

            // The cast holds because RegisterDeserializer only stores an ISerializer<T> under
            // typeof(T).
            return (ISerializer<T>)serializer;
        }

        public ISerializer GetSerializer(Type objectType)
        {
            if (!serializers.TryGetValue(objectType, out object serializer))
            {
                // The fallback is typed on IRepositoryObject, not on objectType, so every
                // unregistered type shares the same generic JSON handling.
                return new GenericJsonSerializer<IRepositoryObject>();
            }

            // The registered generic serializer must also implement the non-generic ISerializer,
            // or this cast throws InvalidCastException.
            return (ISerializer)serializer;
        }

        public T Deserialize<T>(string id, string name, string serializedObject, out IEnumerable<ValidationMessage> validationMessages) where T : IRepositoryObject
        {
            var serializer = GetSerializer<T>();
            return SerializedObject.Deserialize(id, name, serializedObject, serializer, out validationMessages);
        }

        public IRepositoryObject Deserialize(string id, string name, string serializedObject, Type objectType, ISecurityInfo securityInfo, out IEnumerable<ValidationMessage> validationMessages)
        {
            var serializer = GetSerializer(objectType);
            // Unlike the generic overload, this passes the runtime type and security info through,
            // for callers that only know the type at run time.
            return SerializedObject.Deserialize(id, name, objectType, serializedObject, serializer, securityInfo, out validationMessages);
        }


        /// <summary>
        /// Converts an object to the serialized format required for the repository database,
        /// wrapping the object's serialized form in a SerializedObject.
        /// </summary>
        /// <typeparam name="T">The object type to be serialized.</typeparam>
        /// <param name="serializeItem">The actual object instance to be serialized.</param>
        /// <returns>Object serialized in SerializedObject format.</returns>
        public string Serialize<T>(T serializeItem)
        {
            var wrappedSerializer = GetSerializer<T>();

            // Applied to the type's serializer and, below, to the wrapper's serializer, so both go
            // through the same preparation before serializing.
            GenericJsonSerializer<T>.EnsureBackwardsCompatibility(wrappedSerializer);

            // Wrap the object in a serialized object
            SerializedObject serializedItem = new SerializedObject();
            // The wrapper holds the object's already serialized text; for a registered custom
            // serializer this is whatever format that serializer writes.
            serializedItem.WrappedObject = wrappedSerializer.Serialize(serializeItem);

            GenericJsonSerializer<SerializedObject> serializer = new GenericJsonSerializer<SerializedObject>();
            GenericJsonSerializer<SerializedObject>.EnsureBackwardsCompatibility(serializer);

            // Two layers result: the outer JSON describes the SerializedObject, and its
            // WrappedObject holds the inner serialized text.
            return serializer.Serialize(serializedItem);
        }

        public abstract void UpdateLastAccessedDates(IEnumerable<string> ids);

        protected virtual void CheckNameContract(string name)
        {
            // Only rejects names that are null, empty or all whitespace; unlike the folder
            // provider's check, leading or trailing spaces pass, so "  a " is accepted while "   "
            // is not.
            Contract.RequiresNotNullOrEmpty(name?.Trim(), "name cannot be null, empty or just whitespace.");
        }
    }
}
