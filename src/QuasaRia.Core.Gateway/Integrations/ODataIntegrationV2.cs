/*
 * Version-specific OData client that resolves entity schemas from the metadata document and builds
 * report queries with $select, $filter and $expand. RunReport passes every ErpTable through
 * SetSelectFilterAndExpandParameters, which builds one shared parameter set. Lookup IDs fetched
 * from SQL Server through GetFilterIDs are encoded by EncodeFilterIDs as OData "eq … or" groups.
 * The first ErpTable's single endpoint is then queried, and the JSON is unpacked into the base
 * class's shared table dictionary.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway.Models;
using QuasaRia.Core.Data.Connections.DataSources.Errors;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SqlServer;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Entities;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.IoC;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TableEndpoint = QuasaRia.Core.Data.Entities.TableEndpoint;

namespace QuasaRia.Core.Gateway.Integrations
{
    public abstract class ODataIntegrationV2 : ODataIntegration
    {
        protected const string expandClauseIdentifier = "$expand";
        private readonly ILogger<ODataIntegration> logger = IocContainer.Instance.Get<ILogger<ODataIntegrationV2>>();

        public ODataIntegrationV2(GatewayCommandModel model) : base(model)
        {
        }

        /// <summary>
        /// The endpoint names an entity set (collection), or an entity type as "Namespace_Type" (dots written as
        /// underscores, as base types are).
        /// </summary>
        public override Dictionary<string, string> ReadTableSchema(Table table)
        {
            // Metadata is searched by local name only, so XML namespaces in the document do not
            // affect matching.
            var elements = metadata.Descendants().ToList();
            var entitySet = elements.FirstOrDefault(e => e.Name.LocalName == "EntitySet" && (string)e.Attribute("Name") == table.Endpoint);
            var typeName = ((string)entitySet?.Attribute("EntityType") ?? table.Endpoint).Replace('.', '_');
            // Matches either the bare type name or the namespace-qualified form. For Namespace
            // "My.Ns", Name "Customer" and entity set type "My.Ns.Customer", both sides become
            // "My_Ns_Customer". Base types passed as underscored names also resolve through this
            // second form.
            var entityType = elements.FirstOrDefault(e => e.Name.LocalName == "EntityType" &&
                ((string)e.Attribute("Name") == typeName || ((string)e.Parent?.Attribute("Namespace") + "_" + (string)e.Attribute("Name")).Replace('.', '_') == typeName));

            if (entityType == null)
            {
                throw new DataSourceException("Unable to find " + table.Endpoint + " in the metadata", DatasourceConfig.GatewayIdentifier);
            }

            return ReadTableSchema(entityType);
        }

        public override async Task<DataTable> DownloadTableData(Table table, Dictionary<string, string> columnTypes)
        {
            return await DownloadTableData(table.Endpoint, table, columnTypes);
        }

        public override async Task<Dictionary<string, DataTable>> RunReport(GatewayQueryCommandModel model, SqlServerDatabaseConnection sqlServerDatabaseConnection)
        {
            var parameters = new Dictionary<string, string>
            {
                { selectClauseIdentifier, string.Empty },
                { filterClauseIdentifier, string.Empty },
                { expandClauseIdentifier, string.Empty }
            };
            
            foreach (GatewayErpTable erpTable in model.ErpTables)
            {
                // Each ErpTable is limited to a single endpoint.
                if (erpTable.Endpoints.Count > 1)
                {
                    throw new DataSourceException("Querying multi table views as fact via odata is not supported.", DatasourceConfig.GatewayIdentifier);
                }

                SetSelectFilterAndExpandParameters(parameters, erpTable, sqlServerDatabaseConnection);
            }

            // $expand is dropped when no table has navigation. $select and $filter are kept even
            // when empty.
            if (string.IsNullOrWhiteSpace(parameters[expandClauseIdentifier]))
            {
                parameters.Remove(expandClauseIdentifier);
            }
            // Only the first ErpTable is requested. The others take part only through the select
            // and expand paths.
            var factQuery = model.ErpTables.FirstOrDefault();

            if (factQuery != null)
            {
                foreach (TableEndpoint factTable in factQuery.Endpoints)
                {
                    try
                    {
                        logger.LogDebug("Running erp query against {FactTableEndpoint}", factTable);
                        await DoFactTableQuery(factTable, factQuery, parameters, model, sqlServerDatabaseConnection);
                    }
                    catch (DataSourceLoginFailedException ex)
                    {
                        // Login failures surface as a DataSourceException tagged with this
                        // gateway.
                        throw new DataSourceException(ex, DatasourceConfig.GatewayIdentifier);
                    }
                }
            }

            return (this.unpackedDataTables);
        }

        protected async Task DoFactTableQuery(TableEndpoint fact, GatewayErpTable factQuery, Dictionary<string, string> requestParameters, GatewayQueryCommandModel model, SqlServerDatabaseConnection sqlServerDatabaseConnection)
        {
            // This writes into the caller's parameter dictionary, so the format setting persists
            // across endpoints.
            requestParameters["$format"] = "json";
            
            // FormUrlEncodedContent percent-encodes names and values, e.g. "$select" becomes
            // "%24select" and spaces become '+'.
            var urlPath = new FormUrlEncodedContent(requestParameters);
            string queryString = await urlPath.ReadAsStringAsync();
            if (queryString.Length > 0)
            {
                queryString = "?" + queryString;
            }
            
            string responseJson = await APIGetCall(fact.Endpoint + queryString);

            ExtractDataTablesfromJson(model, responseJson);
        }

        /// <summary>
        /// Appends one ErpTable's share to the shared parameters. A table with navigation "Orders"
        /// adds "Orders/Id,Orders/Date" to $select and "Orders" to $expand.
        /// </summary>
        protected void SetSelectFilterAndExpandParameters(Dictionary<string, string> parameters, GatewayErpTable model, SqlServerDatabaseConnection sqlServerDatabaseConnection)
        {
            string navigation = string.Empty;

            if (model.Navigation != string.Empty)
            {
                navigation = model.Navigation + "/";
            }

            if (parameters[selectClauseIdentifier].Length > 0)
            {
                parameters[selectClauseIdentifier] += ",";
            }
            
            parameters[selectClauseIdentifier] += string.Join(",", model.ColumnTypes.Keys.Select(s => navigation + s));

            string filter = model.Filter;

            foreach (var lookupTable in model.FilteringLookupTables)
            {
                var ids = GetFilterIDs(navigation, lookupTable, sqlServerDatabaseConnection);
                // A lookup's IDs join the table filter only while the result stays under 400
                // characters. For example, a 350-character ID group is skipped when the filter
                // already holds 60 characters.
                if (ids.Length > 0 && ids.Length + filter.Length < 400)
                {
                    if (filter.Length > 0)
                    {
                        filter += " and ";
                    }
                    filter += ids;
                }
            }

            // The table's whole filter is added only if the combined $filter stays under 800
            // characters. Otherwise that table contributes no filter at all.
            if (parameters[filterClauseIdentifier].Length + filter.Length < 800)
            {
                if (parameters[filterClauseIdentifier].Length > 0 && !string.IsNullOrEmpty(filter))
                {
                    parameters[filterClauseIdentifier] += " and ";
                }

                parameters[filterClauseIdentifier] += filter;
            }

            if (parameters[expandClauseIdentifier].Length > 0 && !string.IsNullOrEmpty(model.Navigation))
            {
                parameters[expandClauseIdentifier] += ",";
            }
            parameters[expandClauseIdentifier] += model.Navigation;
        }
        
        /// <summary>
        /// Builds "(Orders/CustomerId eq 'A' or Orders/CustomerId eq 'B')" from the rows. No rows
        /// gives an empty string, which the caller skips.
        /// </summary>
        protected override string EncodeFilterIDs(string prefix, GatewaySqlTable lookupTable, string idColumnName, DataTable data)
        {
            if (data.Rows.Count == 0)
            {
                return string.Empty;
            }

            var encodedIDs = new StringBuilder();
            encodedIDs.Append("(");
            foreach (DataRow row in data.Rows)
            {
                encodedIDs.Append(prefix + lookupTable.JoinFields.First().FactColumn + " eq ");
                if (row[idColumnName] is Guid)
                {
                    // Guid IDs use the guid'…' literal form in upper case. All other values become
                    // quoted strings with embedded single quotes doubled.
                    encodedIDs.Append("guid");
                    encodedIDs.Append("'" + row[idColumnName].ToString().ToUpper() + "'");
                }
                else
                {
                    encodedIDs.Append("'" + row[idColumnName].ToString().Replace("'", "''") + "'");    
                }
                encodedIDs.Append(" or ");
            }
            // Removes the trailing " or " (four characters) left by the last row.
            encodedIDs.Remove(encodedIDs.Length - 4, 4);
            encodedIDs.Append(")");

            return encodedIDs.ToString();
        }
    }
}
