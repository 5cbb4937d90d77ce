/*
 * Posts batches of log entries to the server's logging endpoint and fetches the SQL Server
 * connection model the server supplies for logging. Both URLs are built from one base path; the
 * append URL is public.
 */
using QuasaRia.Core.ApiClient.Models.RepositoryObjects.Connections.DataSources.DatabaseConnections.SqlServer;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.Logging;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QuasaRia.Core.ApiClient.Logging
{
    public class QuasaRiaServerLoggingApi : QuasaRiaServerControllerApi
    {
        private const string BaseUri = "Api/Logging/";
        public const string AppendLogEntriesUrl = BaseUri + "AppendLogEntries";
        private const string LoggingConnectionUrl = BaseUri + "LoggingConnection";

        public QuasaRiaServerLoggingApi(QuasaRiaServerApiConnection apiConnection)
            : base(apiConnection)
        {
        }

        public async Task<QuasaRiaServerApiResult<NullApiResult>> AppendLogEntries(List<LogEntryModel> logEntries)
        {
            // The whole list goes as a single POST body, awaited once.
            return await ApiPostAsync<NullApiResult>(AppendLogEntriesUrl, logEntries);
        }

        public QuasaRiaServerApiResult<SqlServerDatabaseConnectionModel> LoggingConnection()
        {
            return ApiGet<SqlServerDatabaseConnectionModel>(LoggingConnectionUrl);
        }

    }
}
