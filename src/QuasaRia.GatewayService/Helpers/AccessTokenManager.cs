namespace QuasaRia.Core.Gateway.Helpers;

/// <summary>
/// Registered with the gateway's services; the gateway's code calls no member of it (the access
/// token is passed on to the API client by ConfigureApiClientMiddleware).
/// </summary>
public class AccessTokenManager
{
}
