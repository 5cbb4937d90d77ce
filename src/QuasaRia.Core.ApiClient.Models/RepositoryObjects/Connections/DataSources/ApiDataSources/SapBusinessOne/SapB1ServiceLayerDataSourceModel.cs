/*
 * SAP Business One service layer connection settings: endpoint, company database, a self-signed
 * certificate thumbprint and a Windows-authentication switch. It also holds temporary credentials
 * and a ColumnsXmlFile value.
 */
namespace QuasaRia.Core.ApiClient.Models.RepositoryObjects.Connections.DataSources.ApiDataSources.SapBusinessOne
{
    public class SapB1ServiceLayerDataSourceModel : ApiDataSourceModel
    {
        public string EndpointUrl { get; set; }
        public string CompanyDB { get; set; }
        public string SelfSignedCertificateThumbprint { get; set; }
        public bool UseWindowsAuthentication { get; set; }
        public string TemporaryUsername { get; set; }
        public string TemporaryPassword { get; set; }
        public string ColumnsXmlFile { get; set; }
    }
}
