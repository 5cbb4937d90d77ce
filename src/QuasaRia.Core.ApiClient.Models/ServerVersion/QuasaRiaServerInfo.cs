using QuasaRia.Core.Security;

namespace QuasaRia.Core.ApiClient.Models.ServerVersion
{
    /// <summary>
    /// Server status sent to the client at connect time, used to decide version compatibility and
    /// whether the repository is usable.
    /// </summary>
    public class QuasaRiaServerInfo
    {
        public string ServerVersion { get; set; }
        public string MinimumClientVersion { get; set; }
        public string RepositoryName { get; set; }
        public bool RepositoryRequiresUpgrade { get; set; }
        public int RepositoryVersion { get; set; }
        public int RequiredRepositoryVersion { get; set; }
        public AuthenticationType ServerAuthenticationType { get; set; }
        public bool ClientCanQueryLog { get; set; }
        /// <summary>
        /// Set when the server has no repository connection; the repository fields are then not
        /// meaningful.
        /// </summary>
        public bool RepositoryNotConnected { get; set; }
        public bool PasswordResetFeatureAvailable { get; set; }
        public string AppInsightsConnString { get; set; }
        /// <summary>
        /// If <c>false</c>, then this is a (non-Cloud) client and it should not offer updates to the
        /// end-user. In other words, in this case, the web-server plugin must pick-up updates and a
        /// standard QuasaRia Client instance should not offer an update.
        /// </summary>
        public bool ClientCanOfferUpdates { get; set; }
    }
}
