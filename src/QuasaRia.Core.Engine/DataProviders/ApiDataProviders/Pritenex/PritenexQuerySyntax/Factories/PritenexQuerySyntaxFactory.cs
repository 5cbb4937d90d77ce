/*
 * Adapts the shared query-syntax factory to the Pritenex API. The constructor swaps in the
 * Pritenex column, join and where builders, stores the page size and turns off the base class's
 * numeric-wildcard flag. SelectQuery passes that page size to every PritenexSelectQuery it
 * creates. Each of those queries builds a new factory from its own resolved page size, so the
 * value moves back and forth between the two classes. The static operator mapping serves
 * multi-value filters, and the alias and count overrides either resolve catalog structures or
 * reject the ones the API cannot express.
 */
using System;
using System.Linq;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Relationships;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Factories.Columns;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Factories.Joins;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Factories.Where;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySpecs;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySpecs.Dimensions;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Scoped.WildCards;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Factories
{
    /// <summary>
    /// Supplies the Pritenex-specific column, join and filter builders, and passes the page size
    /// on to every select query it creates.
    /// </summary>
    public class PritenexQuerySyntaxFactory : QuerySyntaxFactory
    {
        /// <summary>
        /// Page size given to each new PritenexSelectQuery; a value of zero makes that query read
        /// the page size from application settings instead.
        /// </summary>
        public int MaxQueryResultsPerPage { get; set; }
        public const string CurrencyValueFieldName = "CurrencyValue";

        public PritenexQuerySyntaxFactory(int maxQueryResultsPerPage)
        {
            Columns = new PritenexColumnQuerySyntaxFactory();
            Joins = new PritenexJoinQuerySyntaxFactory();
            Where = new PritenexWhereClauseQuerySyntaxFactory();
            this.MaxQueryResultsPerPage = maxQueryResultsPerPage;
            // This base-class flag is set to false for this data source; PritenexOnWildcardValue
            // likewise drops a bare "*" pattern on a non-string column.
            AllowWildcardWithNumericType = false;
        }

        public override SelectQuery SelectQuery()
        {
            return new PritenexSelectQuery(MaxQueryResultsPerPage);
        }

        /// <summary>
        /// Only Equal, NotEqual, In and NotIn are accepted; any other operator throws, and the
        /// message lists the four valid ones. The positive operators map to "$multi" and the
        /// negated ones to "$multini", so NotIn gives "$multini" and In gives "$multi".
        /// </summary>
        public static string ApiEntityMultiValueFieldOperator(WhereOperator whereOperator)
        {
            var validOperations = new[] {WhereOperator.Equal, WhereOperator.NotEqual, WhereOperator.In, WhereOperator.NotIn};

            if (!validOperations.Any(o => o == whereOperator))
            {
                throw new FeatureNotSupportedInPritenexException($"Operator {whereOperator} on an ApiEntityMultiValueField.  Valid operations are: {string.Join(", ", validOperations.Select(o => o.ToString()))}");
            }

            string result = "$multi";

            if (whereOperator == WhereOperator.NotEqual ||
                whereOperator == WhereOperator.NotIn)
            {
                result = "$multini";
            }

            return result;
        }

        /// <summary>
        /// A lookup that starts from a dimension spec, i.e. a lookup on another lookup, is rejected
        /// with the dimension's name in the message. Otherwise the link's hint, when present, takes
        /// precedence over the dimension table's own alias.
        /// </summary>
        internal override string GenerateDimensionTableAlias(IRelatableQuerySpec querySpec, DataDimensionQuerySpec dimQuerySpec, DimensionLink dimensionLink, Relationship relationship)
        {
            string result;
            if (querySpec is DataDimensionQuerySpec)
            {
                throw new FeatureNotSupportedInPritenexException("Pritenex's aggregate API does not support table lookups upon other table lookups.  Only DimensionLinks from MeasureGroups are supported, we cannot have DimensionLinks in a catalog DataDimension.  Affected DataDimension: '" + (querySpec as DataDimensionQuerySpec).Dimension.Name + ".'");
            }

            if (dimensionLink.HasHint)
            {
                result = dimensionLink.Hint;
            }
            else
            {
                result = dimQuerySpec.Table.Alias;
            }

            return result;
        }

        /// <summary>
        /// The attribute named "nwId" serves as the count measure's column. When a measure group
        /// name is given, the dimension is cast to MeasuresDimension and the attribute is looked up
        /// within that group; either cast throws if the object has a different type.
        /// </summary>
        public override ColumnAttributeDimension FakeCountMeasureDimension(IHasAttributes dimension, string measureGroupName = null)
        {
            ColumnAttributeDimension countAttributeDimension;
            if (measureGroupName != null)
            {
                countAttributeDimension = (ColumnAttributeDimension) ((MeasuresDimension) dimension).Attribute(measureGroupName, "nwId");
            }
            else
            {
                countAttributeDimension = (ColumnAttributeDimension) dimension.Attribute("nwId");
            }

            return countAttributeDimension;
        }
    }
}
