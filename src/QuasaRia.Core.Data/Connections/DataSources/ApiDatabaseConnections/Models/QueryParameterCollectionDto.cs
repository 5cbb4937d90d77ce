/*
 * Holds query parameters in a form that JSON can carry: the parameter list plus a separate,
 * possibly null, as-of-date parameter.
 */
using System;
using System.Collections.Generic;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDatabaseConnections.Models;

public class QueryParameterCollectionDto
{
    public List<QueryParameterDto> Parameters { get; set; }
    public QueryParameterDto AsOfDateParameter { get; set; }
}

public class QueryParameterDto
{
    public string ParameterName { get; set; }
    /// <summary>
    /// Typed as object, so JSON decides what type the value has when it is read back.
    /// </summary>
    public object ParameterValue { get; set; }
    public Type DataType { get; set; }
    public string DbTypeName { get; set; }
}
