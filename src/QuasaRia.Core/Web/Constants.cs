/*
 * Shared web strings: the JSON media type, the Bearer scheme, a domain name and the default US
 * culture.
 */
namespace QuasaRia.Core.Web;

public static class Constants
{
    public const string ApplicationJsonContentType = "application/json";
    public const string BearerTokenAuthorizationType = "Bearer";

    public const string QuasaRiaUKDomain = "vendor-uk.example";

    public const string DefaultUSLanguageCode = "en-US";
}
