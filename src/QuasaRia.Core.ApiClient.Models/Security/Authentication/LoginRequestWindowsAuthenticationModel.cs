using QuasaRia.Core.Applications;
using System.ComponentModel.DataAnnotations;

namespace QuasaRia.Core.ApiClient.Models.Security.Authentication {
    /// <summary>
    /// Encapsulates a login request model for the API using Windows Authentication.
    /// </summary>
    public class LoginRequestWindowsAuthenticationModel {

        /// <summary>
        /// Gets or sets the application code, corresponding to the software against which the user's authentication is being made (e.g. Desktop).
        /// </summary>
        [Required]
        public QuasaRiaApplication ApplicationCode { get; set; }
    }
}
