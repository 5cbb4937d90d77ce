/*
 * Fills 16 bytes from a cryptographic random generator, packs them into a Guid and formats it with
 * "N". The result is 32 lowercase hexadecimal digits with no hyphens.
 */
using System;
using System.Security.Cryptography;

namespace QuasaRia.Core.Security
{
    public class RandomPasswordGenerator
    {
        public static string Generate()
        {
            Guid guid;
            using (RNGCryptoServiceProvider provider = new RNGCryptoServiceProvider())
            {
                byte[] buffer = new byte[16];
                provider.GetBytes(buffer);

                guid = new Guid(buffer);
            }

            return guid.ToString("N");
        }
    }
}
