/*
 * Converts query parameter collections to and from transfer objects, so they can cross the HTTP
 * boundary as JSON and be rebuilt against a data source.
 */
using System.Linq;
using QuasaRia.Core.Data.Parameters;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDatabaseConnections.Models
{
    public static class QueryParameterCollectionConverter
    {
        public static QueryParameterCollectionDto ToQueryParameterCollectionDto(this QueryParameterCollection queryParameters)
        {
            return new QueryParameterCollectionDto
            {
                AsOfDateParameter   = ConvertToQueryParameterDto(queryParameters.AsOfDateParameter),
                Parameters = queryParameters.Parameters.Select(ConvertToQueryParameterDto).ToList(),
            };
        }

        /// <summary>
        /// dto.Parameters must be non-null because the loop does not guard it. Parameters are added
        /// in list order before AsOfDateParameter is set.
        /// </summary>
        public static QueryParameterCollection ToQueryParameterCollection(this QueryParameterCollectionDto dto, DataSource dataSource)
        {
            var queryParameterCollection = new QueryParameterCollection(dataSource);
            foreach (var parameter in dto.Parameters)
            {
                queryParameterCollection.AddParameter(ConvertToQueryParameter(parameter));
            }
            queryParameterCollection.AsOfDateParameter = ConvertToQueryParameter(dto.AsOfDateParameter);
            return queryParameterCollection;
        }

        private static QueryParameterDto ConvertToQueryParameterDto(QueryParameter queryParameter)
        {
            // A missing as-of-date parameter stays null on both sides of the round trip.
            if (queryParameter == null) return null;
            return new QueryParameterDto
            {
                ParameterName = queryParameter.ParameterName,
                ParameterValue = queryParameter.ParameterValue,
                DataType = queryParameter.DataType,
                DbTypeName = queryParameter.DbTypeName
            };
        }
        
        private static QueryParameter ConvertToQueryParameter(QueryParameterDto dto)
        {
            if (dto == null) return null;
            return new QueryParameter(dto.ParameterName, dto.ParameterValue, dto.DataType, dto.DbTypeName);
        }

    }
}
