/*
 * Holds one query parameter fixed at construction: a name, a required value, its .NET type and an
 * optional database type name. A blank name or a lone "?" is stored as null, which ToString shows
 * as "?".
 */
using System;
using QuasaRia.Core.Contracts;

namespace QuasaRia.Core.Data.Parameters
{
    public class QueryParameter
    {
        public string ParameterName { get; }

        public object ParameterValue { get; }

        /// <summary>
        /// The cast throws InvalidCastException unless the stored value is a Variant.
        /// </summary>
        public Variant VariantValue => (Variant)ParameterValue;

        public Type DataType { get; }

        public string DbTypeName { get; }

        public QueryParameter(string parameterName, object parameterValue, Type dataType, string dbTypeName = null)
        {
            Contract.RequiresNotNull(parameterValue, nameof(parameterValue));
            Contract.RequiresNotNull(dataType, nameof(dataType));

            if (!string.IsNullOrWhiteSpace(parameterName) && parameterName != "?")
            {
                ParameterName = parameterName;
            }
            ParameterValue = parameterValue;
            DataType = dataType;
            DbTypeName = dbTypeName;
        }

        public override string ToString()
        {
            return $"{ParameterName ?? "?"} = {ParameterValue ?? "null"}";
        }
    }
}
