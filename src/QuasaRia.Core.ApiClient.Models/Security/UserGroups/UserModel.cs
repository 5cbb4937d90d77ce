using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Repository.UserGroups;

namespace QuasaRia.Core.ApiClient.Models.Security.UserGroups
{
    /// <summary>
    /// Encapsulates a QuasaRia user for use with the API.
    /// </summary>
    /// <seealso cref="QuasaRia.Core.ApiClient.Models.Security.UserGroups.UserGroupModel" />
    public class UserModel : UserGroupModel
    {
        /// <summary>
        /// Gets or sets the first name.
        /// </summary>
        /// <value>
        /// The first name.
        /// </value>
        public string FirstName { get; set; }

        /// <summary>
        /// Gets or sets the last name.
        /// </summary>
        /// <value>
        /// The last name.
        /// </value>
        public string LastName { get; set; }

        /// <summary>
        /// Gets or sets the hashed password.
        /// </summary>
        /// <value>
        /// The hashed password.
        /// </value>
        public string HashedPassword { get; set; }

        /// <summary>
        /// Gets or sets the password hashing scheme to use.
        /// </summary>
        /// <value>
        /// The scheme.
        /// </value>
        public User.HashingScheme HashScheme { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the full name of a Windows user once their account has able to be matched
        /// to a Windows (i.e. Active Directory) user.
        /// </summary>
        /// <value>
        /// The windows domain username.
        /// </value>
        public string WindowsDomainUsername { get; set; }

        /// <summary>
        /// Gets or sets the ID of the user's time zone.
        /// </summary>
        /// <value>
        /// The time zone I.
        /// </value>
        public string TimeZoneId { get; set; }

        /// <summary>
        /// Gets or sets the name of the user's culture.
        /// </summary>
        /// <value>
        /// The name of the culture.
        /// </value>
        public string CultureName { get; set; }

        /// <summary>
        /// Gets or sets the number of consecutive failed login atttempts.
        /// </summary>
        /// <value>
        /// The number consecutive failed login atttempts.
        /// </value>
        public int NumberOfConsecutiveFailedLogins { get; set; }

        /// <summary>
        /// Gets or sets the time indicating how long the user is locked until.
        /// </summary>
        /// <value>
        /// The whether the user is locked or not
        /// </value>
        public DateTimeOffset? LockedUntil { get; set; }

        /// <summary>
        /// Gets or sets the previously used password hashes.
        /// </summary>
        /// <value>
        /// The previously used password hashes.
        /// </value>
        public List<string> PreviousPasswordHashes { get; set; }

        /// <summary>
        /// Gets or sets the date of the latest user password change.
        /// </summary>
        /// <value>
        /// The latest date of the password change.
        /// </value>
        public DateTime LastPasswordChangeDate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="UserModel"/> must change their password at next login.
        /// </summary>
        /// <value>
        ///   <c>true</c> if they must change password next login; otherwise, <c>false</c>.
        /// </value>
        public bool MustChangePasswordOnNextLogin { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether logins are disabled for this <see cref="UserModel"/>.
        /// </summary>
        /// <value>
        ///   <c>true</c> if logins are disabled; otherwise, <c>false</c>.
        /// </value>
        public bool LoginsDisabled { get; set; }

        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        /// <value>
        /// The email.
        /// </value>
        public string Email { get; set; }

        /// <summary>
        /// Determines whether a given new password is in a collection of the user's
        /// previous passwords, up to a given number.
        /// </summary>
        /// <param name="newPassword">The new password.</param>
        /// <param name="numberToCheck">The number of previous passwords to check.  Note that 
        /// value is constrained (clamped) to the <see cref="PreviousPasswordHashes"/> count.</param>
        /// <returns>
        ///   <c>true</c> if the collection contains the new password; otherwise, <c>false</c>.
        /// </returns>
        public bool IsAPreviousPassword(string newPassword, int numberToCheck) {
            // Returns false when there is no history, whatever numberToCheck is.
            var result = false;

            if (PreviousPasswordHashes != null) {
                // Take clamps the count to the list length, and a zero or negative count checks
                // nothing. The first entries are taken as the most recent.
                result = PreviousPasswordHashes
                    .Take(numberToCheck)
                    .Any(pph => User.VerifyPassword(newPassword, pph));
            }

            return result;
        }
    }
}
