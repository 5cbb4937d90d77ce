using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway.Models
{
    /// <summary>
    /// A query command sent to the gateway
    /// </summary>
    [JsonObject]
    public class GatewayQueryCommandModel : GatewayCommandModel
    {
        /// <summary>
        /// Flags that the query is asking for schema rather than data.
        /// </summary>
        public bool IsSchemaQuery { get; set; }

        public List<GatewayErpTable> ErpTables { get; set; } = new List<GatewayErpTable>();

        /// <summary>
        /// Parameter names used in this text are expected to match entries in SqlParameters.
        /// </summary>
        public string Sql { get; set; } = string.Empty;

        public List<GatewayQueryParameter> SqlParameters { get; set; } = new List<GatewayQueryParameter>();
    }

    /// <summary>
    /// One ERP table taking part in a gateway query, with its columns, endpoints and lookup joins.
    /// </summary>
    [JsonObject]
    public class GatewayErpTable
    {
        /// <summary>
        /// The table name in the database
        /// </summary>
        public string TableAlias { get; set; } = string.Empty;

        /// <summary>
        /// The native table name that is embedded in the generated SQL. This is important for providers that don't have proper table aliasing capability
        /// </summary>
        public string TableName { get; set; } = string.Empty;

        /// <summary>
        /// A map of column names to their provider types
        /// </summary>
        public Dictionary<string, string> ColumnTypes { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Which endpoints does this table appear in
        /// </summary>
        public List<Data.Entities.TableEndpoint> Endpoints { get; set; } = new List<Data.Entities.TableEndpoint>();

        /// <summary>
        /// Defaults to empty, not null, like the other strings on this type.
        /// </summary>
        public string Navigation { get; set; } = string.Empty;

        /// <summary>
        /// Since we use a simple join approach in the code rather than a maser view that automatically returns related tables and fields we can execute filters on externalised tables and join fields to populate the fetched metadata for this table
        /// </summary>
        public List<GatewaySqlTable> FilteringLookupTables { get; set; } = new List<GatewaySqlTable>();

        /// <summary>
        /// Filter and Parameter are single strings on the table itself, separate from the
        /// per-lookup SqlWhereClauses.
        /// </summary>
        public string Filter { get; set; } = string.Empty;
        public string Parameter { get; set; } = string.Empty;

    }


    /// <summary>
    /// A lookup table joined under a parent table alias. Its own filters and parameters travel with
    /// it.
    /// </summary>
    [JsonObject]
    public class GatewaySqlTable
    {
        /// <summary>
        /// The alias under which the parent entity is stored
        /// </summary>
        public string ParentTableAlias { get; set; } = string.Empty;

        /// <summary>
        /// The alias under which we're storing this table - unique identifier in a given query
        /// </summary>
        public string TableAlias { get; set; } = string.Empty;

        /// <summary>
        /// The name of the table to join to in the sql query
        /// </summary>
        public string TableName { get; set; } = string.Empty;

        /// <summary>
        /// A list of filters configured on this table entity
        /// </summary>
        public List<string> SqlWhereClauses { get; set; } = new List<string>();

        /// <summary>
        /// Filters can be parameterised
        /// </summary>
        public List<GatewayQueryParameter> SqlParameters { get; set; } = new List<GatewayQueryParameter>();

        /// <summary>
        /// A list of join fields that link the parent to this field, which must be returned in the fetve query to allow for nested structures to be mapped
        /// </summary>
        public List<GatewayJoinField> JoinFields { get; set; } = new List<GatewayJoinField>();

    }


    /// <summary>
    /// Value is a Variant with no default, so it is null unless set.
    /// </summary>
    [JsonObject]
    public class GatewayQueryParameter
    {
        public string Name { get; set; } = string.Empty;
        public Variant Value { get; set; }
    }

    /// <summary>
    /// One column pair linking a parent table to a lookup table.
    /// </summary>
    [JsonObject]
    public class GatewayJoinField
    {
        /// <summary>
        /// The column name of the fact entity column to join from
        /// </summary>
        public string FactColumn { get; set; } = string.Empty;

        /// <summary>
        /// The column name of the lookup to join to
        /// </summary>
        public string LookupColumn { get; set; } = string.Empty;

        /// <summary>
        /// The type of the field so we can decide when to compare using quotes in string fields.
        /// Defaults to String if not specified so that quotes are included when generating the comparison
        /// </summary>
        public string DataType { get; set; } = string.Empty;
    }
}
