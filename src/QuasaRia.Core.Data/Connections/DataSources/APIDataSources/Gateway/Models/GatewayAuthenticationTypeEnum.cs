namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway.Models
{
    /// <summary>
    /// How the gateway signs in to the ERP service: basic username and password, or OAuth 2.0.
    /// </summary>
    public enum GatewayAuthenticationTypeEnum
    {
        BasicAuth,
        OAuth2
    }
}
