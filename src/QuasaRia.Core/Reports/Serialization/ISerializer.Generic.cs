using System.Collections.Generic;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Validation;

namespace QuasaRia.Core.Reports.Serialization
{
    /// <summary>
    /// Serializes objects of type T to text and back.
    /// </summary>
    public interface ISerializer<T> : ISerializer
    {
        T Deserialize(string serializedObjectJson, out IEnumerable<ValidationMessage> validationMessages);

        T Deserialize(string serializedObjectJson, ISecurityInfo securityInfo, out IEnumerable<ValidationMessage> validationMessages);

        string Serialize(T obj);
    }
}
