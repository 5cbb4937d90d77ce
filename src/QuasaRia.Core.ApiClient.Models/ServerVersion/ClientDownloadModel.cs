namespace QuasaRia.Core.ApiClient.Models.ServerVersion
{
    /// <summary>
    /// Carries the location from which an updated client can be downloaded.
    /// </summary>
    public class ClientDownloadModel
    {
        public string DownloadUrl { get; set; }
    }
}
