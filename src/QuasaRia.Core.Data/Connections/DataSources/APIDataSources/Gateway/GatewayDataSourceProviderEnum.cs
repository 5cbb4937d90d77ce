namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway
{
    /// <summary>
    /// The system a gateway data source reads from.
    /// </summary>
    public enum GatewayDataSourceProviderEnum
    {
        ODataV2,
        ODataV4,
        Acumatica,
        SAPByD
    }
}
