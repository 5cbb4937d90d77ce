/*
 * Declares a node in a tree of table-level query specifications. Each spec has a table and a
 * catalog table name, an optional parent spec linked by a relationship, and a list of child specs.
 * Methods taking a SelectQuery and QueryProperties add a join or add the spec to the query. The
 * parent link and its relationship are settable, while the child list has only a getter, and
 * RegisterChildQuerySpec takes the child, a relationship and a catalog provider. Flags report
 * whether this node or its children have where clauses or select columns.
 */
using System.Collections.Generic;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Relationships;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing;
using QuasaRia.Core.Olap.Reports.Calculations;
using QuasaRia.Core.Olap.Selections;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs
{
    internal interface IRelatableQuerySpec
    {
        Entity Table { get; }
        string CatalogTableName { get; }
        bool ShouldAddJoin { get; }
        bool ChildrenHaveWhereClause { get; }
        IRelatableQuerySpec ParentQuerySpec { get; set; }
        Relationship RelationshipToParent { get; set; }
        UniqueList<IRelatableQuerySpec> ChildQuerySpecs { get; }
        bool HasWhereClause { get; }
        bool HasSelectColumns { get; }
        bool ChildrenHaveSelectColumns { get; }
        IEnumerable<IWhereClause> WhereClauses { get; }

        void AddJoin(SelectQuery result, QueryProperties properties);

        void RegisterChildQuerySpec(IRelatableQuerySpec childQuerySpec, Relationship relationshipToChild,
            ICatalogProvider catalogProvider);

        void AddToQuery(SelectQuery query, QueryProperties properties);

        void ExtractRequirementsFromSpec(Catalog.SerializedObjects.Cube catalogCube, CalculationDependencies calcDependencies,
            IEnumerable<BucketingDimension> bucketingDimensions);

        /// <summary>
        /// Same as the overload above, plus a UniqueList of dimensions that are already joined.
        /// </summary>
        void ExtractRequirementsFromSpec(Catalog.SerializedObjects.Cube catalogCube, CalculationDependencies calcDependencies,
            IEnumerable<BucketingDimension> bucketingDimensions, UniqueList<Dimension> joinedDimensions);

        Column DatabaseColumn(ICatalogProvider catalogProvider, string catalogTableName, string columnName);
        bool PushWhereClause(string tableName, string columnName, SingleDimensionSelection selection);
        AttributeDimension AttributeDimension(string tableName, string parentDimensionAttributeName);

        void AddLookupDimensionRelatedColumnToSelectClause(
            ColumnAttributeDimension parentAttributeDimension);
    }
}
