using QuasaRia.Core.QuasaRiaServerApi;

namespace QuasaRia.Core.ApiClient.Models.Security
{
    /// <summary>
    /// Class to contain result of a user logging in to QuasaRia.
    /// </summary>
    public class LoginResultModel
    {
        /// <summary>
        /// Gets or sets a value indicating whether the user must change or update their QuasaRia password
        /// on their next successful login attempt. 
        /// </summary>
        /// <remarks>If the server has this value set as true, then the client should immediately take the user
        /// to a change password dialog on their next successful login attempt.</remarks>
        public bool MustChangePasswordOnNextLogin { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the age of an idle QuasaRia user account to authentication the user 
        /// with.
        /// </summary>
        /// <value>
        /// The idle time in minutes.
        /// </value>
        public int IdleTimeMinutes { get; set; }

        /// <summary>
        /// Gets or sets the token set containing the various tokens used for web APi authentication
        /// </summary>
        /// <value>
        /// The token set.
        /// </value>
        public TokenSetModel TokenSet { get; set; }
    }
}
