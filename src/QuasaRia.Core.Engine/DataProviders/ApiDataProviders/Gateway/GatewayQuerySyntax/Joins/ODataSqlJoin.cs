/*
 * A SQL join that also records the parent relationship's navigation and parameter text, copied
 * from the query spec when the join's extra data is set.
 */
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Joins;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Gateway.GatewayQuerySyntax.Joins
{
    public class ODataSqlJoin : SqlJoin
    {
        //
        // Summary:
        //     Gets or sets join data. Property used by Odata to store the navigation and parameter
        //     values.
        public string Navigation { get; set; }
        public string Parameter { get; set; }

        #region Constructors
        public ODataSqlJoin() : base() { }
        #endregion

        #region Methods
        internal override void SetAdditionalData(IRelatableQuerySpec querySpec)
        {
            // Missing values become empty strings, so both properties are non-null after this
            // call; RelationshipToParent itself must be non-null because it is dereferenced here.
            Navigation = querySpec.RelationshipToParent.Navigation ?? string.Empty;
            Parameter  = querySpec.RelationshipToParent.Parameter ?? string.Empty;
        }
        #endregion
    }
}
