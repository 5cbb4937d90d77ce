/*
 * Maps OData entity metadata to column schemas and turns OData JSON responses into DataTables for
 * the gateway, which a version-specific subclass builds on. InitialiseHttpClient sets the Accept
 * and auth headers, and InitializeAsync must run before schema reads because it fills the shared
 * metadata document. ReadTableSchema walks an EntityType element, pulling in base types through
 * the Table overload. The extraction methods fill the shared unpackedDataTables dictionary, keyed
 * by table name: the first ErpTable becomes the main table, and navigation properties become their
 * own tables. GetFilterIDs queries SQL Server for lookup IDs and hands the rows to the subclass's
 * EncodeFilterIDs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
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
using QuasaRia.Core.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuasaRia.Core.Gateway.Integrations
{
    /// <summary>
    /// Translates between OData Edm type names, .NET type names stored as strings, and SQL Server
    /// column type text.
    /// </summary>
    public static class GatewayTypeMapper
    {
        public const string CSharpInt64    = "System.Int64";
        public const string CSharpInt32    = "System.Int32";
        public const string CSharpInt16    = "System.Int16";
        public const string CSharpString   = "System.String";
        public const string CSharpDecimal  = "System.Decimal";
        public const string CSharpBoolean  = "System.Boolean";
        public const string CSharpDateTime = "System.DateTime";
        public const string CSharpGuid     = "System.Guid";
        public const string CSharpByteAr   = "System.Byte[]";

        /// <summary>
        /// Edm.Binary columns arrive here as System.Byte[] and become [timestamp], so a byte array
        /// column is created as a SQL Server rowversion column. Unknown names throw rather than
        /// fall back to a default.
        /// </summary>
        public static string MapCSharpTypeToSqlServer(string csharpType)
        {
            switch (csharpType)
            {
                case CSharpInt64:
                    return "[bigint]";
                case CSharpInt32:
                    return "[int]";
                case CSharpInt16:
                    return "[smallint]";
                case CSharpString:
                    return "[nvarchar]";
                case CSharpDecimal:
                    return "[decimal](19, 4)";
                case CSharpBoolean:
                    return "[bit]";
                case CSharpDateTime:
                    return "[datetime]";
                case CSharpGuid:
                    return "[uniqueidentifier]";
                case CSharpByteAr:
                    return "[timestamp]";
                default:
                    throw new ArgumentException("Unrecognised type: " + csharpType);
            }
        }
        
        /// <summary>
        /// Several Edm types collapse onto one .NET type: Double and Single become Decimal, Byte
        /// and SByte become Int16, and TimeOfDay, Duration and Time stay as strings. Any Edm name
        /// not listed, including null, throws ArgumentException.
        /// </summary>
        public static string MapOdataColumnTypeToCSharp(string odataType)
        {
            string csharpType = "[nvarchar](50)";
            switch (odataType)
            {
                case "Edm.Int64":
                    csharpType = CSharpInt64;
                    break;
                case "Edm.Int32":
                    csharpType = CSharpInt32;
                    break;
                case "Edm.Int16":
                    csharpType = CSharpInt16;
                    break;
                case "Edm.String":
                    csharpType = CSharpString;
                    break;
                case "Edm.Decimal":
                case "Edm.Double":
                case "Edm.Single":
                    csharpType = CSharpDecimal;
                    break;
                case "Edm.Byte":
                case "Edm.SByte":
                    csharpType = CSharpInt16;
                    break;
                case "Edm.Date":
                    csharpType = CSharpDateTime;
                    break;
                case "Edm.TimeOfDay":
                case "Edm.Duration":
                    csharpType = CSharpString;
                    break;
                case "Edm.Boolean":
                    csharpType = CSharpBoolean;
                    break;
                case "Edm.DateTimeOffset":
                    csharpType = CSharpDateTime;
                    break;
                case "Edm.DateTime":
                    csharpType = CSharpDateTime;
                    break;
                case "Edm.Time":
                    csharpType = CSharpString;
                    break;
                case "Edm.Guid":
                    csharpType = CSharpGuid;
                    break;
                case "Edm.Binary":
                    csharpType = CSharpByteAr;
                    break;
                default:
                    throw new ArgumentException("Unrecognised type: " + odataType);
            }

            return csharpType;
        }
    }

    public abstract class ODataIntegration : GatewayAPIIntegration
    {
        protected const string selectClauseIdentifier = "$select";
        protected const string filterClauseIdentifier = "$filter";

        /// <summary>
        /// Parsed service metadata (CSDL) that ReadTableSchema searches. It stays null until
        /// InitializeAsync completes.
        /// </summary>
        protected XDocument metadata;

        /// <summary>
        /// Result tables built up across extraction calls and keyed by ErpTable TableName. The main
        /// table and every navigation table share this one dictionary.
        /// </summary>
        protected Dictionary<string, DataTable> unpackedDataTables = new Dictionary<string, DataTable>();

        public ODataIntegration(GatewayCommandModel model) : base(model)
        {
        }

        public override async Task InitialiseHttpClient()
        {
            // Clearing Accept first stops repeated initialisation from stacking duplicate media
            // types.
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            if (DatasourceConfig.GatewayAuthenticationType == GatewayAuthenticationTypeEnum.BasicAuth)
            {
                // Basic auth sends "username:password" as Base64 of its ASCII bytes. Any other
                // configured auth type goes through the OAuth2 flow instead.
                string authenticationCredentials = DatasourceConfig.Username + ":" + DecryptPassword(DatasourceConfig.EncryptedPassword);
                authenticationCredentials = Convert.ToBase64String(Encoding.ASCII.GetBytes(authenticationCredentials));

                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authenticationCredentials);
            }
            else
            {
                await DoOAuth2(httpClient);
            }
        }
        
        public override async Task InitializeAsync(GatewayInitialisationCommandModel model, string metadataEndpoint)
        {
            string metadataXml = string.Empty;

            // An endpoint containing ".xml" is read as a local file under wwwroot/Metadata in the
            // current directory. Anything else, including null, is fetched from the service under
            // the "ODatav4/" path.
            if (metadataEndpoint != null && metadataEndpoint.Contains(".xml"))
            {
                string sourceXmlFile = Directory.GetCurrentDirectory() + "/wwwroot/Metadata/" + metadataEndpoint;
                if (File.Exists(sourceXmlFile))
                {
                    metadataXml = File.ReadAllText(sourceXmlFile);
                }
                else
                {
                    throw new DataSourceException("Unable to find " + sourceXmlFile, DatasourceConfig.GatewayIdentifier);
                }
            }
            else
            {
                metadataXml = await APIGetCall("ODatav4/" + metadataEndpoint);
            }

            using (var reader = new StringReader(metadataXml))
            {
                metadata = XDocument.Load(reader);
            }
        }

        /// <summary>
        /// Returns property name to .NET type name, plus a TableKeyIdentifier entry that holds the
        /// key columns as bracketed, comma-separated text such as "[OrderId], [LineNo]".
        /// </summary>
        protected Dictionary<string, string> ReadTableSchema(XElement entityElement)
        {
            var columnList = new Dictionary<string, string>();

            // A BaseType such as "NS.Base" becomes the endpoint "NS_Base" and goes through the
            // Table overload, so inherited columns are read first and the derived type's own
            // properties can overwrite them by name.
            if (entityElement.Attribute("BaseType") != null)
            {
                Table baseTable = new Table
                {
                    Endpoint = entityElement.Attribute("BaseType").Value.Replace('.', '_')
                    
                };

                columnList = ReadTableSchema(baseTable);
            }
            

            foreach (XElement element in entityElement?.Elements())
            {
                if (element.Name.LocalName == "Property")
                {
                    var name = element.Attribute("Name")?.Value;
                    var type = GatewayTypeMapper.MapOdataColumnTypeToCSharp(element.Attribute("Type")?.Value);

                    // Keeps at most one byte array column per table. A second Edm.Binary property
                    // is dropped because each maps to a SQL Server timestamp column, and a table
                    // can hold only one of those.
                    if (type != GatewayTypeMapper.CSharpByteAr || !columnList.ContainsValue(GatewayTypeMapper.CSharpByteAr))
                    {
                        columnList[name] = type;
                    }
                }
                else if (element.Name.LocalName == "Key")
                {
                    var keyBuilder = new StringBuilder();
                    foreach (XElement keyElement in element.Elements())
                    {
                        if (keyElement.Name.LocalName == "PropertyRef")
                        {
                            // For key refs A and B this builds "[A], [B], ", and the two-character
                            // Remove below trims that to "[A], [B]". A Key element with no
                            // PropertyRef would leave Remove with a negative start, which throws.
                            keyBuilder.Append("[" + keyElement.Attribute("Name")?.Value + "], ");
                        }
                    }
                    keyBuilder.Remove(keyBuilder.Length - 2, 2);
                    columnList[TableKeyIdentifier] = keyBuilder.ToString();
                }
            }

            return columnList;
        }
        
        protected abstract string EncodeFilterIDs(string prefix, GatewaySqlTable lookupTable, string idColumnName, DataTable data);

        /// <summary>
        /// Builds a select of the first join's lookup column from the dbo table and alias, with
        /// bracket characters in those names doubled. The lookup table's where clauses are appended
        /// in order, and its parameters are bound as query parameters rather than inlined.
        /// </summary>
        protected virtual string GetFilterIDs(string prefix, GatewaySqlTable lookupTable, SqlServerDatabaseConnection sqlConnection)
        {
            var queryParameters = new QueryParameterCollection(sqlConnection);
            string lookupColumn = lookupTable.JoinFields.First().LookupColumn;
            string sql = "select " + lookupColumn + " from [dbo].[" + lookupTable.TableName?.Replace("]", "]]") + "] [" + lookupTable.TableAlias?.Replace("]", "]]") + "] where ";

            foreach (string whereClause in lookupTable.SqlWhereClauses)
            {
                sql += whereClause;
            }

            foreach (GatewayQueryParameter sqlParameter in lookupTable.SqlParameters)
            {
                queryParameters.AddParameter(new QueryParameter(sqlParameter.Name, sqlParameter.Value.Value(), sqlParameter.Value.DotNetType));
            }

            DataTable lookupResponse = sqlConnection.ExecuteQuery(sql, queryParameters);

            // prefix carries the navigation path, so the encoded filter refers to the right
            // property on the fact entity.
            return EncodeFilterIDs(prefix, lookupTable, lookupColumn, lookupResponse);
        }
        
        /// <summary>
        /// Wraps a single table in a throwaway query model so it can use the same JSON extraction
        /// as reports. Alias and name are set equal because extraction stores the result under
        /// TableName, and the lookup below reads it back by alias.
        /// </summary>
        protected async Task<DataTable> DownloadTableData(string endpoint, Table table, Dictionary<string, string> columnTypes)
        {
            var responseJson = await APIGetCall(endpoint);

            var gatewayModel = new GatewayQueryCommandModel();
            var erpTable = new GatewayErpTable();
            erpTable.ColumnTypes = columnTypes;
            erpTable.TableName = table.TableName;
            erpTable.TableAlias = table.TableName;
            
            gatewayModel.ErpTables.Add(erpTable);
            
            ExtractDataTablesfromJson(gatewayModel, responseJson);

            return (this.unpackedDataTables[erpTable.TableAlias]);
        }
        
        protected virtual void ExtractDataTablesfromJson(GatewayQueryCommandModel model, string json)
        {
            var dataTable = new DataTable();

            // Only the first ErpTable's column types describe top-level properties. Other
            // ErpTables are reached only as navigation properties.
            Dictionary<string, string> columnTypes = model.ErpTables.First().ColumnTypes;

            JObject responseObject = JsonConvert.DeserializeObject<JObject>(json);
            // The rows are expected in the top-level "value" array of the response. A body without
            // it throws when read.
            JArray jsonArray = responseObject.GetValue("value").ToObject<JArray>();

            ExtractDataFromJsonArray(model, dataTable, columnTypes, jsonArray);
        }

        protected void ExtractDataFromJsonArray(GatewayQueryCommandModel model, DataTable dataTable, Dictionary<string, string> columnTypes, JArray jsonArray)
        {
            foreach (JObject jObject in jsonArray)
            {
                ExtractJsonRow(model, dataTable, columnTypes, jObject);
            }

            // A response with no rows would otherwise give a table with no columns. Here the
            // columns are built from the schema instead, and only entries whose type name resolves
            // are used, so the TableKeyIdentifier text such as "[A], [B]" is skipped.
            if (dataTable.Rows.Count == 0)
            {
                foreach (KeyValuePair<string, string> dataColumn in columnTypes)
                {
                    Type t = Type.GetType(dataColumn.Value);
                    if (t != null)
                    {
                        dataTable.Columns.Add(dataColumn.Key, t);
                    }
                }
            }

            // Navigation tables collect one row per occurrence, so an entity expanded under
            // several parent rows appears several times. Each table already stored is rebuilt with
            // duplicate rows removed, using a comparison of all column values.
            foreach (string key in unpackedDataTables.Keys.ToList())
            {
                DataTable oldDataTable = unpackedDataTables[key];
                DataTable distinctTable = oldDataTable.Clone();
                oldDataTable.AsEnumerable().Distinct(DataRowComparer.Default).ForEach(r => distinctTable.ImportRow(r));
                unpackedDataTables[key] = distinctTable;
            }

            // The main table is stored after the dedupe pass, so its own rows are kept as they
            // are, and any earlier table under the same name is replaced.
            unpackedDataTables[model.ErpTables.First().TableName] = dataTable;
        }

        /// <summary>
        /// Fills one row from one JSON object. Properties that are not columns are tried as
        /// navigation properties, and their nested objects go into separate tables through
        /// recursion. The row is added only after every property is processed.
        /// </summary>
        protected void ExtractJsonRow(GatewayQueryCommandModel model, DataTable dataTable, Dictionary<string, string> columnTypes, JObject jObject)
        {
            DataRow dataRow = dataTable.NewRow();

            foreach (JProperty jProperty in jObject.Properties())
            {
                if (!ExtractJsonCell(columnTypes, dataTable, dataRow, jProperty))
                {
                    GatewayErpTable navigationTable = model.ErpTables.FirstOrDefault(et => et.Navigation == jProperty.Name);

                    if (navigationTable != null)
                    {
                        DataTable navigationDataTable;
                        // A navigation table is created the first time its property is met, and it
                        // is shared by every later row.
                        if (!unpackedDataTables.TryGetValue(navigationTable.TableName, out navigationDataTable))
                        {
                            navigationDataTable = new DataTable();
                            unpackedDataTables[navigationTable.TableName] = navigationDataTable;
                        }

                        if (jProperty.Value is JObject navigationObject)
                        {
                            ExtractJsonRow(model, navigationDataTable, navigationTable.ColumnTypes, navigationObject);
                        }
                        else if (jProperty.Value is JArray navigationArray)
                        {
                            // Collection-valued navigation adds one row per object element.
                            // Elements that are not objects are ignored.
                            foreach (JObject navigationItem in navigationArray.OfType<JObject>())
                            {
                                ExtractJsonRow(model, navigationDataTable, navigationTable.ColumnTypes, navigationItem);
                            }
                        }
                    }
                }
            }
            
            dataTable.Rows.Add(dataRow);
        }

        /// <summary>
        /// Returns true when the property is a column of this table, even when the value is left
        /// unset. Columns are added as they are first met in the JSON, using the schema's type.
        /// </summary>
        private bool ExtractJsonCell(Dictionary<string, string> columnTypes, DataTable dataTable, DataRow dataRow, JProperty jProperty)
        {
            bool isMainTableColumn = columnTypes.TryGetValue(jProperty.Name, out var expectedType);

            if (isMainTableColumn)
            {
                var expectedDotNetType = Type.GetType(expectedType);
                
                if (!dataTable.Columns.Contains(jProperty.Name))
                {
                    dataTable.Columns.Add(jProperty.Name, expectedDotNetType);    
                }
                
                if (jProperty.Value.Type != JTokenType.Null)
                {
                    switch (expectedType)
                    {
                        case GatewayTypeMapper.CSharpGuid:
                            // Guid values are written as their text form rather than parsed here.
                            dataRow[jProperty.Name] = jProperty.Value.ToString();
                            break;
                        case GatewayTypeMapper.CSharpByteAr:
                            // Binary values are stored as the UTF-8 bytes of the token's text, not
                            // decoded.
                            dataRow[jProperty.Name] = Encoding.UTF8.GetBytes(jProperty.Value.ToString());  
                            break;
                        case GatewayTypeMapper.CSharpString:
                            dataRow[jProperty.Name] = jProperty.Value.ToString().Trim();
                            break;
                        default:
                            if (!string.IsNullOrEmpty(jProperty.Value.ToString()))
                            {
                                // Other types convert the JSON token directly, e.g. the value 42
                                // into an Int64 column. An empty token text leaves the cell as
                                // DBNull.
                                dataRow[jProperty.Name] = Convert.ChangeType(jProperty.Value, expectedDotNetType);    
                            }
                            
                            break;
                    }
                }
                else if (
                        columnTypes.TryGetValue(TableKeyIdentifier, out string tableKey) 
                        && tableKey.Contains("[" + jProperty.Name + "]")
                    )
                {
                    // A null string key becomes an empty string so the row still has a usable key.
                    // A null key of any other type aborts extraction.
                    if (expectedType == GatewayTypeMapper.CSharpString)
                    {
                        dataRow[jProperty.Name] = "";
                    }
                    else
                    {
                        throw new DataSourceException("Encountered unexpected null value in key field " + jProperty.Name + " of entity.",
                            DatasourceConfig.GatewayIdentifier);
                    }
                }
            }

            return isMainTableColumn;
        }
    }
}
