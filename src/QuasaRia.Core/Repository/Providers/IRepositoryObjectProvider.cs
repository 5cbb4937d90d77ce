/*
 * Defines how repository objects are stored, versioned, described and converted to and from
 * serialized text. Generic members are constrained to IRepositoryObject, and reads return
 * ValidationMessage items through an out parameter alongside the result. Descriptor members return
 * RepositoryObjectDescriptor records, and their includeSerializedObject flag asks for the
 * serialized text as well.
 */
using QuasaRia.Core.Reports.Serialization;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Validation;
using System;
using System.Collections.Generic;

namespace QuasaRia.Core.Repository.Providers
{
    public interface IRepositoryObjectProvider
    {
        string GetPathByName<T>(string name, string repositoryFolderPath, IRepositoryUser user)
            where T : IRepositoryObject;

        /// <summary>
        /// Callers must supply a variable for validationMessages, and C# requires an implementation
        /// to assign it before returning normally.
        /// </summary>
        T Get<T>(string path, IRepositoryUser user, out IEnumerable<ValidationMessage> validationMessages)
            where T : IRepositoryObject;

        /// <summary>
        /// Unlike Get, this takes no user, and the optional propertyName and propertyValue filters
        /// both default to null.
        /// </summary>
        IEnumerable<T> GetAll<T>(string path, out IEnumerable<ValidationMessage> validationMessages, string propertyName = null, string propertyValue = null)
            where T : IRepositoryObject;

        /// <summary>
        /// logSave defaults to true, so a caller must pass false to opt out.
        /// </summary>
        void Save<T>(string path, T saveItem, IRepositoryUser user, string comments = null, bool logSave = true)
            where T : IRepositoryObject;

        bool Delete(string path, IRepositoryUser user);

        IEnumerable<RepositoryObjectDescriptor> History(string path, IRepositoryUser user, bool includeSerializedObject, int version);

        RepositoryObjectDescriptor GetRepositoryObjectDescriptor(string path, bool includeSerializedObject);

        IEnumerable<RepositoryObjectDescriptor> FindRepositoryObjectsByType(string type, bool includeSerializedObject);

        RepositoryObjectDescriptor GetRepositoryObjectDescriptor(string parentFolderPath, string objectName, bool includeSerializedObject);

        IEnumerable<RepositoryObjectDescriptor> GetRepositoryObjectDescriptors(IEnumerable<string> paths, bool includeSerializedObject);

        void RenameRepositoryObject(string path, string newName, IRepositoryUser user);

        void MoveRepositoryObject(string path, string newPath, IRepositoryUser user);

        void CopyRepositoryObject(string path, string newPath, IRepositoryUser user);

        void Import(IEnumerable<RepositoryObjectDescriptor> objects, IRepositoryUser user);

        void UpdateLastAccessedDates(IEnumerable<string> ids);

        void RegisterDeserializer<T>(ISerializer<T> serializer);

        T Deserialize<T>(string path, string name, string serializedObject, out IEnumerable<ValidationMessage> validationMessages)
            where T : IRepositoryObject;

        /// <summary>
        /// This non-generic form takes the target Type and an ISecurityInfo, for callers that know
        /// the object type only at run time.
        /// </summary>
        IRepositoryObject Deserialize(string path, string name, string serializedObject, Type objectType, ISecurityInfo securityInfo,  out IEnumerable<ValidationMessage> validationMessages);

        string Serialize<T>(T serializeItem);

        ISerializer<T> GetSerializer<T>();
        /// <summary>
        /// This is the non-generic counterpart of GetSerializer&lt;T&gt;, taking a run-time Type
        /// and returning the non-generic ISerializer.
        /// </summary>
        ISerializer GetSerializer(Type objectType);

        int GetRepositoryObjectMaxVersion();
    }
}
