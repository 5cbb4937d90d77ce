using QuasaRia.Core.Serialization;
using QuasaRia.Core.Validation;
using System;
using System.Collections.Generic;
using System.Text;

namespace QuasaRia.Core.Helpers.UI
{
    /// <summary>
    /// Converts an object to / from JSON, before converting the result to / from Base 64.
    /// </summary>
    /// <remarks>
    /// Base 64 encoding issues have resulted in issues encoding / decoding some characters (such as '/').
    /// E.g. the Json equivalent of "Aggregate Rows/Columns to" would normally be encoded, but the '/' was sometimes being decoded incorrectly.
    /// This approach is being used to work around this issue.
    /// </remarks>
    public static class Base64JsonConvert
    {
        #region Public Methods

        public static string SerializeObject<T>(T obj)
        {
            var serializer = new GenericJsonSerializer<T>();
            var result = serializer.Serialize(obj);
            // The JSON text is encoded as UTF-8 and then as Base64. Deserialize must reverse both
            // steps in the opposite order.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(result));
        }

        public static T Deserialize<T>(string base64JsonEncodedObject, out IEnumerable<ValidationMessage> validationMessages)
        {
            var serializer = new GenericJsonSerializer<T>();
            // Convert.FromBase64String throws a FormatException on text that is not valid Base64.
            // In that case no validation messages are produced.
            var decoded = Convert.FromBase64String(base64JsonEncodedObject);
            var json = Encoding.UTF8.GetString(decoded);
            return serializer.Deserialize(json, out validationMessages);
        }

        #endregion
    }
}
