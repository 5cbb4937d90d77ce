namespace QuasaRia.Core.ApiClient.Models.Security
{
    /// <summary>
    /// API model for QuasaRia password policies.
    /// </summary>
    public class QuasaRiaPasswordPolicyModel
    {
        /// <summary>
        /// Gets or sets a value indicating the minimum length requirement for QuasaRia user passwords. 
        /// </summary>
        /// <value>
        /// The minimum length requirement.
        /// </value>
        /// <seealso cref="Repository.UserGroups.QuasaRiaPasswordPolicy.MinimumLength"/>
        public int MinimumLength { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the minimum number of unique characters a password must have
        /// </summary>
        /// <value>
        /// The minimum number of unique characters.
        /// </value>
        /// <seealso cref="Repository.UserGroups.QuasaRiaPasswordPolicy.MinimumUniqueCharacters"/>
        public int MinimumUniqueCharacters { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether passwords must have uppercase characters in them. 
        /// </summary>
        /// <value>
        /// <c>true</c> if passwords must contain uppercase characters; otherwise, <c>false</c>.
        /// </value>
        /// <seealso cref="Repository.UserGroups.QuasaRiaPasswordPolicy.RequireUppercaseCharacters"/>
        public bool RequireUppercaseCharacters { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether passwords must have lowercase characters in them.
        /// </summary>
        /// <value>
        /// <c>true</c> if passwords must contain lowercase characters; otherwise, <c>false</c>.
        /// </value>
        /// <seealso cref="Repository.UserGroups.QuasaRiaPasswordPolicy.RequireLowercaseCharacters"/>
        public bool RequireLowercaseCharacters { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether passwords must have numbers in them.
        /// </summary>
        /// <value>
        ///   <c>true</c> if passwords must contain numbers (i.e. 0 to 9); otherwise, <c>false</c>.
        /// </value>
        public bool RequireDigits { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether passwords must have symbols in them.
        /// </summary>
        /// <value>
        ///   <c>true</c> if passwords must contain symbols; otherwise, <c>false</c>.
        /// </value>
        /// <seealso cref="Repository.UserGroups.QuasaRiaPasswordPolicy.RequireSymbols"/>
        public bool RequireSymbols { get; set; }

        /// <summary>
        /// Gets or sets a value indicating how many of the most commonly used passwords will be excluded from being
        /// set as valid passwords.
        /// </summary>
        /// <value>
        /// The common passwords exclusion count.
        /// </value>
        /// <seealso cref="Repository.UserGroups.QuasaRiaPasswordPolicy.CommonPasswordsExclusionCount"/>
        public int CommonPasswordsExclusionCount { get; set; }

        /// <summary>
        /// Gets or sets a value representing how many previous passwords cannot be re-used.
        /// </summary>
        /// <value>
        /// The number of previous passwords to exclude.
        /// </value>
        /// <seealso cref="Repository.UserGroups.QuasaRiaPasswordPolicy.NumberOfPreviousPasswordsToExclude"/>
        public int NumberOfPreviousPasswordsToExclude { get; set; }

        /// <summary>
        /// Gets or sets a value representing the minimum amount of days that must have passed since
        /// the previous password change in order to change the password.
        /// </summary>
        /// <value>
        /// The minimum password age in days.
        /// </value>
        /// <seealso cref="Repository.UserGroups.QuasaRiaPasswordPolicy.MinimumPasswordAgeInDays"/>
        public int MinimumPasswordAgeInDays { get; set; }

        /// <summary>
        /// Gets or sets a value representing the maximum amount of days a password stays valid for
        /// before it expires, after which it will force the user to change the password.
        /// </summary>
        /// <value>
        /// The maximum password age in days.
        /// </value>
        /// <seealso cref="Repository.UserGroups.QuasaRiaPasswordPolicy.MaximumPasswordAgeInDays"/>
        public int MaximumPasswordAgeInDays { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether passwords must be different from both the username and
        /// first and last name.
        /// </summary>
        /// <value>
        /// <c>true</c> if passwords must be different from the username and names; otherwise, <c>false</c>.
        /// </value>
        /// <seealso cref="Repository.UserGroups.QuasaRiaPasswordPolicy.MustNotMatchUser"/>
        public bool MustNotMatchUser { get; set; }
    }
}
