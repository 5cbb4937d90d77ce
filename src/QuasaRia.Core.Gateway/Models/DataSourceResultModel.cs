/*
 * Holds a success flag and a message, read from the gateway's authentication test response.
 */
namespace QuasaRia.Core.Gateway.Models
{
    public class DataSourceResultModel
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
