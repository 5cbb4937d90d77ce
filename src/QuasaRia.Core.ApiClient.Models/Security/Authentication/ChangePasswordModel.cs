using System.ComponentModel.DataAnnotations;

namespace QuasaRia.Core.ApiClient.Models.Security.Authentication {
    /// <summary>
    /// Encapsulates a password change request model for the API.
    /// </summary>
    public class ChangePasswordModel {
        /// <summary>
        /// Gets or sets the old password.
        /// </summary>
        /// <value>
        /// The old password.
        /// </value>
        [Required, DataType(DataType.Password)]
        public string OldPassword { get; set; }

        /// <summary>
        /// Gets or sets the new password.
        /// </summary>
        /// <value>
        /// The new password.
        /// </value>
        [Required, DataType(DataType.Password)]
        public string NewPassword { get; set; }
    }
}
