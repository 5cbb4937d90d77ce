using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Reports.Serialization;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Serialization;
using QuasaRia.Core.Utilities;
using QuasaRia.Core.Validation;
using Newtonsoft.Json;

namespace QuasaRia.Core.Repository
{
    /// <summary>
    /// The stored form of a repository object: the object's own serialized text, wrapped in JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class SerializedObject
    {
        /// <summary>
        /// The object's serialized text.
        /// </summary>
        [JsonProperty]
        public string WrappedObject { get; set; }

        /// <summary>
        /// Throws when there is no wrapped object to read.
        /// </summary>
        public void Validate()
        {
            Contract.Requires<SerializationException>(!string.IsNullOrEmpty(this.WrappedObject), "The serialized object does not contain a wrapped object.");
        }

        /// <summary>
        /// The serialized text compressed with the given scheme; scheme 0, GZip, is the only one.
        /// </summary>
        public static byte[] Compress(string serializedObject, int compressionScheme)
        {
            Contract.Requires<NotSupportedException>(compressionScheme == 0, $"Compression scheme {compressionScheme} is not supported.");
            return CompressionHelper.Compress(serializedObject);
        }

        /// <summary>
        /// The serialized text back from bytes compressed with the given scheme (see Compress).
        /// </summary>
        public static string Decompress(byte[] compressedSerializedObject, int compressionScheme)
        {
            Contract.Requires<NotSupportedException>(compressionScheme == 0, $"Compression scheme {compressionScheme} is not supported.");
            return CompressionHelper.Decompress(compressedSerializedObject);
        }

        public static T Deserialize<T>(string id, string name, string serializedObject, ISerializer<T> serializer, out IEnumerable<ValidationMessage> validationMessages) where T : IRepositoryObject
        {
            return Deserialize(id, name, serializedObject, serializer, null, out validationMessages);
        }

        public static T Deserialize<T>(string id, string name, string serializedObject, ISerializer<T> serializer, ISecurityInfo securityInfo, out IEnumerable<ValidationMessage> validationMessages) where T : IRepositoryObject
        {
            return (T)Deserialize(id, name, typeof(T), serializedObject, serializer, securityInfo, out validationMessages);
        }

        /// <summary>
        /// Unwraps the text and reads the object with the given serializer (resetting it for the
        /// security info when one is given); the object then takes the given id and name, which the
        /// wrapped text does not hold.
        /// </summary>
        public static IRepositoryObject Deserialize(string id, string name, Type objectType, string serializedObject, ISerializer serializer, ISecurityInfo securityInfo, out IEnumerable<ValidationMessage> validationMessages)
        {
            Contract.RequiresNotNull(serializer, nameof(serializer));

            var messages = new List<ValidationMessage>();

            SerializedObject wrapper = new GenericJsonSerializer<SerializedObject>().Deserialize(serializedObject, out IEnumerable<ValidationMessage> wrapperMessages);
            messages.AddRange(wrapperMessages);
            wrapper.Validate();

            var result = (IRepositoryObject)serializer.Deserialize(wrapper.WrappedObject, objectType, securityInfo, out IEnumerable<ValidationMessage> objectMessages);
            messages.AddRange(objectMessages);

            if (result != null)
            {
                if (Guid.TryParse(id, out Guid guid))
                {
                    result.Id = guid;
                }

                result.Name = name;
            }

            validationMessages = messages;

            return result;
        }
    }
}
