/*
 * Holds the DataProtection configuration section: the key ring blob URI and the encryption key
 * URI.
 */
namespace QuasaRia.WebReader.WebApp.DependencyInjection.DataProtection;

public class DataProtectionOptions
{
    public const string Key = "DataProtection";
    
    public string KeyRingBlobUri { get; set; } = null!;
    public string EncryptionKeyUri { get; set; } = null!;
}
