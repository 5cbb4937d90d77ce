using System;
using System.Collections.Generic;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Validation;

namespace QuasaRia.Core.Reports.Serialization
{
    /// <summary>
    /// Turns serialized text back into an object of a type given at run time.
    /// </summary>
    public interface ISerializer
    {
        /// <summary>
        /// Type names replaced by their current names before reading and after writing.
        /// </summary>
        Dictionary<string, string> ObsoleteTypeMap { get; }

        object Deserialize(string serializedObjectJson, Type objectType, out IEnumerable<ValidationMessage> validationMessages);

        /// <summary>
        /// With security info, the object's non-persistable parts are reset after reading.
        /// </summary>
        object Deserialize(string serializedObjectJson, Type objectType, ISecurityInfo securityInfo, out IEnumerable<ValidationMessage> validationMessages);
    }
}
