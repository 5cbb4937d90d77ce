using System;
using System.Security;
using QuasaRia.Core.Applications;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Serialization;
using Newtonsoft.Json;

namespace QuasaRia.Core.Helpers
{
    /// <summary>
    /// Wraps a model in a <see cref="SignedPayload"/> whose hash covers the client application and
    /// the payload, and reads the model back only when the hash matches.
    /// </summary>
    public static class SignedPayloadHelper
    {
        public static string CreateSignedPayloadAndSerializeToJson<T>(T model, QuasaRiaApplication clientApplication)
        {
            var signedPayload = new SignedPayload
            {
                Payload = JsonConvert.SerializeObject(model),
                PublicSalt = Guid.NewGuid().ToString("N"),
                ClientApplication = clientApplication
            };
            signedPayload.Hash = ComputeHash(signedPayload);

            return JsonConvert.SerializeObject(signedPayload);
        }

        /// <summary>
        /// Throws a <see cref="SecurityException"/> when the payload was not signed or was changed.
        /// </summary>
        public static T DeserializeFromSignedPayload<T>(SignedPayload signedPayload)
        {
            if (signedPayload?.Payload == null || !string.Equals(signedPayload.Hash, ComputeHash(signedPayload), StringComparison.Ordinal))
            {
                throw new SecurityException("The payload signature is not valid.");
            }

            return JsonConvert.DeserializeObject<T>(signedPayload.Payload);
        }

        private static string ComputeHash(SignedPayload signedPayload)
        {
            return (signedPayload.ClientApplication + signedPayload.Payload).Sha512Hash(signedPayload.PublicSalt + GenericJsonSerializer<SignedPayload>.Part2);
        }
    }
}
