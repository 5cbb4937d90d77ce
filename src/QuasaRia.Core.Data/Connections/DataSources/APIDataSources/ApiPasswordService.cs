/*
 * Encrypts and decrypts API passwords with the key text and scheme version fixed at construction.
 * ApiDataSource builds a new instance for every encrypt or decrypt call, passing its own key text
 * and version.
 */
using System.Net.Http;
using QuasaRia.Core.Extensions;
using Newtonsoft.Json;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources
{
    public class ApiPasswordService
    {
        private readonly string important;
        private readonly int encryptionVersion;

        public ApiPasswordService(string important, int encryptionVersion)
        {
            this.important = important;
            this.encryptionVersion = encryptionVersion;
        }

        /// <summary>
        /// Returns null for a null password and for any version other than 1, so only version 1
        /// produces stored text.
        /// </summary>
        public string EncryptPassword(string password)
        {
            string encryptedPassword = null;

            if (encryptionVersion == 1 && password != null)
            {
                encryptedPassword = password.Encrypt(this.important);
            }

            return encryptedPassword;
        }

        /// <summary>
        /// No version check is made here; the text is decrypted with the same key text whatever
        /// version wrote it.
        /// </summary>
        public string DecryptPassword(string encryptedPassword)
        {
            return encryptedPassword.Decrypt(this.important);
        }
    }
}
