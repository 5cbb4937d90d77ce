/*
 * Sets up ASP.NET Core data protection so that its key ring is stored in Azure Blob Storage and
 * encrypted with an Azure Key Vault key.
 */
namespace QuasaRia.WebReader.WebApp.DependencyInjection.DataProtection;

using Azure.Identity;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.DataProtection;

public static class WebApplicationBuilderExtensions
{
    public static WebApplicationBuilder AddDataProtectionWithAzureKeyStore(this WebApplicationBuilder builder)
    {
        // If the DataProtection section is missing, Get returns null and the next statement throws
        // when reading the URI properties, which stops startup.
        DataProtectionOptions dataProtectionOptions = builder.Configuration.GetSection(DataProtectionOptions.Key).Get<DataProtectionOptions>()!;

        // Both the blob store and Key Vault are reached with DefaultAzureCredential, so the host's
        // Azure identity needs access to each.
        builder.Services
               .AddDataProtection()
               .PersistKeysToAzureBlobStorage(new Uri(dataProtectionOptions.KeyRingBlobUri), new DefaultAzureCredential())
               .ProtectKeysWithAzureKeyVault(new Uri(dataProtectionOptions.EncryptionKeyUri), new DefaultAzureCredential());

        return builder;
    }
}
