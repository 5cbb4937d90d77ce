/*
 * Holds a payload string with an optional public salt, a hash and the client application it
 * belongs to.
 */
using QuasaRia.Core.Applications;

namespace QuasaRia.Core.Serialization
{
    public class SignedPayload
    {
        public string Payload { get; set; }
        public string? PublicSalt { get; set; }
        public string Hash { get; set; }

        public QuasaRiaApplication ClientApplication { get; set; }
    }
}
