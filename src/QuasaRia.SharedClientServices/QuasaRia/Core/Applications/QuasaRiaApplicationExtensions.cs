namespace QuasaRia.Core.Applications
{
    public static class QuasaRiaApplicationExtensions
    {
        /// <summary>
        /// The value a client application signs its SSO requests with: its name, as in the signed
        /// payloads (SignedPayloadHelper).
        /// </summary>
        public static string ClientSecret(this QuasaRiaApplication quasaRiaApplication)
        {
            return quasaRiaApplication.ToString();
        }
    }
}
