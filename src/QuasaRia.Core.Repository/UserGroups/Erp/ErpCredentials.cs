/*
 * Holds a username and password for one data source, keeping the password only in encrypted form.
 * SetPassword encrypts with a per-instance key and DecryptPassword reverses it; the username,
 * encrypted password and data source id are the serialized fields.
 */
using System;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Data;
using Newtonsoft.Json;

namespace QuasaRia.Core.Repository.UserGroups.Erp
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ErpCredentials
    {
        public ErpCredentials(Guid dataSourceId)
        {
            // An empty data source id is rejected, so every instance is tied to a real data
            // source.
            Contract.RequiresNotEmpty(dataSourceId, "dataSourceId");
            this.dataSourceId = dataSourceId;
        }

        [JsonProperty]
        private string username = null;
        [JsonProperty]
        private string encryptedPassword = null;
        [JsonProperty]
        private Guid dataSourceId;

        public string Username
        {
            get { return username; }
            set
            {
                username = value;
            }
        }

        public string EncryptedPassword
        {
            get { return encryptedPassword; }
        }

        public Guid DataSourceId
        {
            get { return dataSourceId; }
        }

        /// <summary>
        /// Not marked for serialization, so the key is rebuilt from these calls whenever an
        /// instance is created; the field initializer runs before the constructor body.
        /// </summary>
        private string important = Contract.Important("ENCRYPTION_KEY_PLACEHOLDER" + DatabaseService.Important());

        public void SetPassword(string password)
        {
            // A null, empty or whitespace password clears the stored value, and DecryptPassword
            // then returns null.
            if (string.IsNullOrWhiteSpace(password))
            {
                encryptedPassword = null;
                return;
            }
            encryptedPassword = password.Encrypt(important);
        }

        /// <summary>
        /// The password will be in an eccrypted state inside the class.
        /// This function will decrypt it.
        /// </summary>
        public string DecryptPassword()
        {
            // Returns null when no password has been set.
            return encryptedPassword?.Decrypt(important);
        }
    }
}
