/*
 * Defines the abstract base for dimension query specs. On top of QuerySpec, it adds a single
 * overridable hook that adds the dimension to a measure group's filter subquery. The base version
 * of that hook passes the work to QuerySpecHelper along with this spec and the shared
 * QueryProperties.
 */
using QuasaRia.Core.Collections;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.Sql.QueryGeneration;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Reports.Calculations;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs.Helpers;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing;
using QuasaRia.Core.Data;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using QuasaRia.Core.Data.Columns.Calculated;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.MemberSelections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySpecs.Dimensions
{
    /// <summary>
    /// The constructor only forwards its arguments to QuerySpec. The dimension, report spec, schema
    /// and syntax factory it keeps are the fields that subclasses such as DataDimensionQuerySpec
    /// use.
    /// </summary>
    internal abstract class DimensionQuerySpec : QuerySpec
    {
        #region Constructor
        protected DimensionQuerySpec(Dimension dimension, OlapReportSpec reportSpec, SchemaProvider schema, QuerySyntaxFactory querySyntaxFactory)
            : base(dimension, reportSpec, schema, querySyntaxFactory) {}
        #endregion

        #region Query Adding

        /// <summary>
        /// A subclass can override this when its filter subquery needs something other than the
        /// helper's default handling.
        /// </summary>
        public virtual void AddToMeasureGroupFilterQuery(SelectQuery filterSubQuery, QueryProperties properties)
        {
            QuerySpecHelper.AddToMeasureGroupFilterQuery(this, filterSubQuery, properties);
        }

        #endregion
    }
}
