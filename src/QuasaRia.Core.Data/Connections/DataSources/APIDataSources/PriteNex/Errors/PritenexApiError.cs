/*
 * Plain holder for one API error entry: its type, subtype, code, description and style as nullable
 * strings.
 */
namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.Errors
{
    public class PritenexApiError
    {
        public string? ErrorType { get; set; }
        public string? ErrorSubType { get; set; }
        public string? ErrorCode { get; set; }
        public string? ErrorDescription { get; set; }
        public string? ErrorStyle { get; set; }
    }
}
