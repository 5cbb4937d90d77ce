using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace QuasaRia.Core.Repository.UserGroups
{
    /// <summary>
    /// A person who logs in; stored as a repository object in the security users folder.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class User : UserGroup, IRepositoryUser
    {
        /// <summary>
        /// How HashedPassword was made.
        /// </summary>
        public enum HashingScheme
        {
            /// <summary>
            /// PBKDF2 (HMAC-SHA1, 10000 rounds): "base64 salt:base64 hash".
            /// </summary>
            Pbkdf2
        }

        public override string UserGroupType => "User";

        [JsonProperty]
        public string FirstName { get; set; }

        [JsonProperty]
        public string Surname { get; set; }

        [JsonProperty]
        public string Email { get; set; }

        [JsonProperty]
        public string WindowsDomainUsername { get; set; }

        [JsonProperty]
        public string HashedPassword { get; set; }

        [JsonProperty]
        public HashingScheme HashScheme { get; set; }

        [JsonProperty]
        public string TimeZoneId { get; set; }

        [JsonProperty]
        public string CultureName { get; set; }

        [JsonProperty]
        public int NumberOfConsecutiveFailedLogins { get; set; }

        [JsonProperty]
        public DateTimeOffset? LockedUntil { get; set; }

        [JsonProperty]
        public List<string> PreviousPasswordHashes { get; set; }

        [JsonProperty]
        public DateTime LastPasswordChangeDate { get; set; }

        [JsonProperty]
        public bool MustChangePasswordOnNextLogin { get; set; }

        [JsonProperty]
        public bool LoginsDisabled { get; set; }

        /// <summary>
        /// True when the password hashes to the given "salt:hash" value; false for an empty or
        /// malformed hash.
        /// </summary>
        public static bool VerifyPassword(string password, string hashedPassword)
        {
            var parts = (hashedPassword ?? string.Empty).Split(':');
            if (password == null || parts.Length != 2)
            {
                return false;
            }
            try
            {
                byte[] expected = Convert.FromBase64String(parts[1]);
                using (var pbkdf2 = new Rfc2898DeriveBytes(password, Convert.FromBase64String(parts[0]), 10000))
                {
                    return pbkdf2.GetBytes(expected.Length).SequenceEqual(expected);
                }
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
