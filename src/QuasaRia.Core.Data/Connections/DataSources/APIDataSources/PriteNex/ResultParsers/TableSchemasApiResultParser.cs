/*
 * Extension accessors over a schema metadata JSON token. Each one reads a single named property
 * and returns null when that property is missing, and the enum names the kinds of metadata table.
 */
namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.ResultParsers
{
    using System.ComponentModel;
    using QuasaRia.Core.Extensions;
    using Newtonsoft.Json.Linq;

    public static class TableSchemasApiResultParser
    {
        /// <summary>
        /// A missing key gives null, but a value that is not a JSON array throws
        /// InvalidCastException.
        /// </summary>
        public static JArray? Fields(this JToken token) => (JArray)token["Fields"];
        public static string? TableType(this JToken token) => (string)token["TableType"];

        public static string TableTypeString(MetaDataTableType tableType)
        {
            return tableType.ToDescription();
        }
        public static JToken? JoinTablesMetaData(this JToken token) => token["JoinTablesMetadata"];
        public static JToken? HeaderDetailMetadata(this JToken token) => token["HeaderDetailMetadata"];
        public static JToken? PrimaryJoinTable(this JToken token) => token["PrimaryJoinTable"];
        public static JToken? HeaderTable(this JToken token) => token["HeaderTable"];
        public static string? TableName(this JToken token) => (string)token["TableName"];

        /// <summary>
        /// A missing IsWorkField counts as false; a value that cannot convert to bool throws during
        /// the cast.
        /// </summary>
        public static bool IsWorkField(this JToken token)
        {
            var isWorkField = false;
            var jsonIsWorkField = token["IsWorkField"];
            if (jsonIsWorkField != null)
            {
                isWorkField = (bool)jsonIsWorkField;
            }

            return isWorkField;
        }

        public static JToken? CompositeFields(this JToken token) => token["CompositeFields"];

        public enum MetaDataTableType
        {
            Join,
            /// <summary>
            /// The Description attribute supplies "Header/Detail" as this member's text for
            /// TableTypeString, which other members do not have.
            /// </summary>
            [Description("Header/Detail")]
            HeaderDetail,
            Main,
            Header,
            Detail,
            Summary
        }
    }
}
