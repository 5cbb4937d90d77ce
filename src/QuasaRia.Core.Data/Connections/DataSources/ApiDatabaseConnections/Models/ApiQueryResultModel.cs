/*
 * Holds the server's reply to a query request.
 */
namespace QuasaRia.Core.Data.Connections.DataSources.ApiDatabaseConnections.Models;

public class ApiQueryResultModel
{
    /// <summary>
    /// The result DataTable, serialized and base64-encoded.
    /// </summary>
    public string DataTableBase64Serialized { get; set; }
}
