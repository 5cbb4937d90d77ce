/*
 * Base JSON serializer built on Newtonsoft.Json. Each call builds settings through the virtual
 * CreateSettings. Obsolete type names from ObsoleteTypeMap are rewritten in the raw JSON before
 * reading and after writing. After deserialization, the overridable ResetNonPersistables runs, but
 * only when security info is given. The trace output is logged only when the settings carry a
 * TraceWriter.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Reports.Serialization;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Validation;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Serialization
{
    public abstract class Serializer<T> : ISerializer<T>
    {
        /// <summary>
        /// Keys are plain substrings replaced in the JSON text, not parsed type names. Subclasses
        /// and EnsureBackwardsCompatibility fill the map.
        /// </summary>
        public Dictionary<string, string> ObsoleteTypeMap { get; } = new Dictionary<string, string>();

        public virtual object Deserialize(string serializedObjectJson, Type objectType, out IEnumerable<ValidationMessage> validationMessages)
        {
            // Overloads without security info pass null, so ResetNonPersistables is skipped and
            // the returned messages are empty.
            return Deserialize(serializedObjectJson, objectType, null, out validationMessages);
        }

        public virtual T Deserialize(string serializedObjectJson, out IEnumerable<ValidationMessage> validationMessages)
        {
            return (T)Deserialize(serializedObjectJson, typeof(T), null, out validationMessages);
        }

        public virtual T Deserialize(string serializedObjectJson, ISecurityInfo securityInfo, out IEnumerable<ValidationMessage> validationMessages)
        {
            return (T)Deserialize(serializedObjectJson, typeof(T), securityInfo, out validationMessages);
        }

        public virtual object Deserialize(string serializedObjectJson, Type objectType, ISecurityInfo securityInfo, out IEnumerable<ValidationMessage> validationMessages)
        {
            Contract.RequiresNotNullOrEmpty(serializedObjectJson, nameof(serializedObjectJson));
            Contract.RequiresNotNull(objectType, nameof(objectType));

            // Rewriting happens before parsing, so the $type names written by an older build
            // resolve to current types.
            serializedObjectJson = ReplaceObsoleteTypes(serializedObjectJson);

            List<ValidationMessage> validationMsgs = new List<ValidationMessage>();

            var settings = CreateSettings();
            settings.Error = (sender, args) => { validationMsgs.Add(new ValidationMessage() { Level = ValidationLevel.Error, Message = args.ErrorContext.Error.Message }); };
            T? obj = JsonConvert.DeserializeObject<T>(serializedObjectJson, settings);
            LogTrace(settings);

            // Reset runs only with security info; otherwise the caller gets an empty message
            // sequence.
            if (securityInfo != null)
            {
                validationMessages = ResetNonPersistables(obj, securityInfo);
            }
            else
            {
                validationMessages = Enumerable.Empty<ValidationMessage>();
            }

            return obj;
        }

        public virtual string Serialize(T obj)
        {
            Contract.RequiresNotNull(obj, nameof(obj));

            var settings = CreateSettings();
            var result = JsonConvert.SerializeObject(obj, settings);
            LogTrace(settings);

            // The map also applies to output. With the CoreLib mapping, "System.String,
            // System.Private.CoreLib" is written as "System.String, mscorlib".
            return ReplaceObsoleteTypes(result);
        }

        public virtual JsonSerializerSettings CreateSettings()
        {
            return CreateDefaultSettings();
        }

        public static JsonSerializerSettings CreateDefaultSettings()
        {
            JsonSerializerSettings result = new JsonSerializerSettings();
            // Writes $type for every object, and, below, $id/$ref for every object so that shared
            // references and cycles round-trip. Members with default values are omitted.
            result.TypeNameHandling = TypeNameHandling.All;
            result.DefaultValueHandling = DefaultValueHandling.Ignore;
            result.PreserveReferencesHandling = PreserveReferencesHandling.All;
            result.ReferenceLoopHandling = ReferenceLoopHandling.Serialize;
            result.Converters = new JsonConverter[] { new ArrayReferencePreservingConverter() };
            // Null removes Json.NET's nesting-depth limit.
            result.MaxDepth = null;

            return result;
        }


        protected string ReplaceObsoleteTypes(string serializedObjectJson)
        {
            foreach (var kvp in ObsoleteTypeMap)
            {
                // Replacements run in the dictionary's enumeration order. If one mapping's value
                // contains another mapping's key, that later key is rewritten again.
                serializedObjectJson = serializedObjectJson.Replace(kvp.Key, kvp.Value);
            }

            return serializedObjectJson;
        }


        protected virtual IEnumerable<ValidationMessage> ResetNonPersistables(T obj, ISecurityInfo securityInfo)
        {
            // The default does nothing; ReportSerializer overrides it.
            return Enumerable.Empty<ValidationMessage>();
        }

        private void LogTrace(JsonSerializerSettings settings)
        {
            // CreateDefaultSettings sets no TraceWriter, so logging happens only when an override
            // of CreateSettings adds one.
            if (settings.TraceWriter == null)
            {
                return;
            }

            // The logger is resolved from the IoC container on each call.
            var logger = IocContainer.Instance.Get<IOldLogger>();
            logger.Debug<Serializer<T>>(settings.TraceWriter.ToString(), null);
        }
    }
}
