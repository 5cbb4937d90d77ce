// Stand-in for Azure.Extensions.AspNetCore.DataProtection.Keys: Azure Key Vault cannot be reached here.
using System;
using Azure.Core;

namespace Microsoft.AspNetCore.DataProtection
{
    public static class AzureDataProtectionKeyVaultKeyBuilderExtensions
    {
        /// <summary>
        /// Would wrap the data-protection keys with the Key Vault key at keyIdentifier; Key Vault is
        /// not available here, so this refuses rather than leave the keys unwrapped.
        /// </summary>
        public static IDataProtectionBuilder ProtectKeysWithAzureKeyVault(this IDataProtectionBuilder builder, Uri keyIdentifier, TokenCredential tokenCredential)
        {
            throw new NotSupportedException($"Azure Key Vault is not available here (key '{keyIdentifier}'): this build uses a stand-in for Azure.Extensions.AspNetCore.DataProtection.Keys.");
        }
    }
}
