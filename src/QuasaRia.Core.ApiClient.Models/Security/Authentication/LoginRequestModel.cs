using QuasaRia.Core.Applications;
using System.ComponentModel.DataAnnotations;

namespace QuasaRia.Core.ApiClient.Models.Security.Authentication
{
    /// <summary>
    /// Encapsulates a login request model for the API.
    /// </summary>
    public class LoginRequestModel
    {
        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>
        /// The username.
        /// </value>
        [Required]
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        [Required]
        [DataType(DataType.Password)]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a persistent/permanent authentication cookie should be used. This will overwrite any token set on a previous login for the application code.
        /// </summary>
        /// <value>
        /// <c>true</c> if the authentication should be remembered; otherwise, <c>false</c>.
        /// </value>
        [Display(Name = "Remember me")]
        public bool RememberMe { get; set; }

        /// <summary>
        /// Gets or sets the name of the machine, which is sent to the server when a user logs in.
        /// Note that this must not be null/empty - use "UNKNOWN"  for unknown / dummy entries
        /// </summary>
        /// <value>
        /// The name of the machine.
        /// </value>
        public string MachineName { get; set; }

        /// <summary>
        /// Gets or sets the application code, corresponding to the software against which the user's authentication is being made (e.g. Desktop).
        /// </summary>
        [Required]
        public QuasaRiaApplication ApplicationCode { get; set; }
    }
}
