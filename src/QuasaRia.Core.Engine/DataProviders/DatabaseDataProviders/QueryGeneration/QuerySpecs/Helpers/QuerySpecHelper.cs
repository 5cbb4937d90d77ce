/*
 * Builds the tree of relatable query specs behind a SQL select, and turns that tree into joins,
 * select columns and filters. LoadDimensionLinksRecursive follows dimension links from a measure
 * group or dimension. It creates a spec per linked dimension through CreateDimensionQuerySpec and
 * attaches it with RegisterChildQuerySpec, which clones the relationship and resolves its link
 * criteria to database columns by climbing the parent chain. AddJoin later turns each spec into
 * one join whose ON conditions come from that cloned relationship, with an Auto join type settled
 * by GetJoinType. A joinedDimensions list shared across the recursion stops the same dimension
 * being joined twice.
 */
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Catalog.SerializedObjects;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Relationships;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Between;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.Blanks;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.Nulls;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.Lookups;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Relatable;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Columns.Calculated;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Engine.DataProviders.Sql.QueryGeneration;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs.Dimensions;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs.MeasureGroups.Relatable;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySpecs;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySpecs.Dimensions;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Joins;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing;
using QuasaRia.Core.Olap.Elements.Dimensions.Lookups;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Calculations;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Columns;
using System;
using System.Collections.Generic;
using System.Linq;
using Dimension = QuasaRia.Core.Olap.Elements.Dimensions.Dimension;
using DataDimension = QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DataDimension;
using LookupDimension = QuasaRia.Core.Catalog.SerializedObjects.Dimensions.Lookups.LookupDimension;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs.Helpers
{
    /// <summary>
    /// Holds no state: every member is static, and callers pass all context in explicitly.
    /// </summary>
    internal class QuerySpecHelper
    {
        public static void AddJoin(SelectQuery query, IRelatableQuerySpec querySpec)
        {
            // A spec that should not be joined leaves the query untouched; this method never
            // visits child specs itself.
            if (!querySpec.ShouldAddJoin) return;

            Join joinClause = query.QuerySyntaxFactory.Joins.Join();

            // The join type comes from the relationship to the parent. An Auto type becomes
            // inner when any descendant filters rows, otherwise left outer; see GetJoinType.
            joinClause.JoinType = GetJoinType(querySpec.RelationshipToParent.JoinType, querySpec.ChildrenHaveWhereClause);
            joinClause.To = querySpec.Table;
            joinClause.SetAdditionalData(querySpec);

            // Each criterion of the relationship becomes one entry in the ON list. These are the
            // criteria on the clone whose columns RegisterChildQuerySpec filled in.
            foreach (var c in querySpec.RelationshipToParent.LinkCriteria)
            {
                JoinCriteria(c, joinClause, query.QuerySyntaxFactory);
            }

            query.Join(joinClause);
        }

        public static void RegisterChildQuerySpec(IRelatableQuerySpec querySpec, IRelatableQuerySpec childQuerySpec, Relationship relationshipToChild, ICatalogProvider catalogProvider)
        {
            Contract.RequiresNotNull(childQuerySpec, "childQuerySpec");
            Contract.RequiresNotNull(relationshipToChild, "relationshipToChild");

            // The link is made in both directions before any column is resolved, because
            // DatabaseColumnRecursive climbs ParentQuerySpec to find columns that live on ancestor
            // tables.
            querySpec.ChildQuerySpecs.Add(childQuerySpec);
            childQuerySpec.ParentQuerySpec = querySpec;

            // Cloning gives this child its own relationship object, because the loop below writes
            // resolved database columns onto its criteria.
            childQuerySpec.RelationshipToParent = (Relationship) relationshipToChild.Clone();

            // Lookup specs return here with their criteria unresolved, so no column lookup is
            // attempted for them.
            if (childQuerySpec is LookupDimensionQuerySpec) return; // Lookup query specs don't have columns set.

            // Only a missing column is logged with the relationship name before being rethrown
            // with its stack intact. Other failures, such as an unknown criterion type, pass
            // through unlogged.
            try
            {
                foreach (var c in childQuerySpec.RelationshipToParent.LinkCriteria)
                {
                    UpdateLinkCriteriaColumns(c, childQuerySpec, catalogProvider);
                }
            }
            catch (RequiredColumnNotFoundException ex)
            {
                IocContainer.Instance.Get<IOldLogger>().Error<QuerySpecHelper>("There is a problem with the relationship named '" + relationshipToChild.Name + "'.", ex);
                throw;
            }
        }

        public static bool ChildrenHaveWhereClause(IRelatableQuerySpec querySpec)
        {
            // This walks the whole subtree. A filter at any depth counts, which is what turns
            // Auto joins into inner joins on the path down to it.
            return querySpec.ChildQuerySpecs.Any(c => c.HasWhereClause || c.ChildrenHaveWhereClause);
        }

        /// <summary>
        /// Mirrors the where-clause check, but for select columns anywhere in the subtree.
        /// </summary>
        public static bool ChildrenHaveSelectColumns(IRelatableQuerySpec querySpec)
        {
            return querySpec.ChildQuerySpecs.Any(c => c.HasSelectColumns || c.ChildrenHaveSelectColumns);
        }

        public static void JoinCriteria(LinkCriteria criteria, Join joinClause, QuerySyntaxFactory querySyntaxFactory)
        {
            // One link criterion yields exactly one where clause, appended to the join's ON list.
            joinClause.On.Add(querySyntaxFactory.Where.WhereClauseFromLinkCriteria(criteria));
        }

        /// <summary>
        /// Works in four passes. It creates a spec for each new linked dimension, attaches the
        /// deferred specs that name a prerequisite, recurses into each created data dimension's own
        /// links, and finally lets child measure group specs load their links. Sorting by
        /// PrerequisiteDimension puts links with a null or empty prerequisite ahead of those that
        /// name one.
        /// </summary>
        public static void LoadDimensionLinksRecursive(IRelatableQuerySpec querySpec, IHasDimensionLinks hasLinks, UniqueList<Dimension> joinedDimensions, RelatableMeasureGroup measureGroup, CalculationDependencies calcDependencies, SchemaProvider schema, OlapReportSpec reportSpec, Cube catalogCube, bool isSchemaQuery, QuerySyntaxFactory querySyntaxFactory, Dictionary<string, Catalog.SerializedObjects.Dimensions.Dimension> allCubeDims)
        {
            // Holds only the specs created in this call, so a prerequisite must be created by the
            // same call that needs it.
            var createdQuerySpecs = new Dictionary<QuasaRia.Core.Olap.Elements.Dimensions.Dimension, IRelatableQuerySpec>();
            var preReqQuerySpecList = new List<PreReqQuerySpec>();

            foreach (var dimensionLink in hasLinks.DimensionLinks.OrderBy(dl => dl.PrerequisiteDimension))
            {
                var olapDimension = schema.GetDimension(reportSpec.CubeUniqueName, NameUtils.ToUniqueName(dimensionLink.DimensionName));

                // Dimensions unknown to the schema, or already joined by any call sharing this
                // list, are skipped without a message.
                if (olapDimension == null || joinedDimensions.Contains(olapDimension)) continue;

                // Don't follow links to dimensions in the same measure group.  We shouldn't need to do that.  The relationship defined in the relationship catalog entry should be sufficient (as the links are just a duplication of that data).
                var catalogDataDimension = allCubeDims.TryGetValue(olapDimension.Name, out var linkedDim) ? linkedDim as DataDimension : null;

                if (catalogDataDimension != null)
                {
                    // Compares against the outer measure group's table even during recursion into
                    // child groups. With no measure group, the comparison is against null.
                    if (catalogDataDimension.Table.Name == measureGroup?.Table.Name) continue;
                }

                if (!allCubeDims.TryGetValue(dimensionLink.DimensionName, out Catalog.SerializedObjects.Dimensions.Dimension catalogDimension))
                {
                    // In debug mode this throws; otherwise it logs a warning and the link is
                    // dropped.
                    ThrowExceptionIfDebugElseLogWarning("A dimension link defined for " + hasLinks.GetType().Name + " '" + hasLinks.Name + "' refers to dimension '" + dimensionLink.DimensionName + "' which could not be found in the catalog for cube '" + catalogCube.Name + "'.");
                    continue;
                }

                var relationship = schema.CatalogProvider.Relationship(dimensionLink.RelationshipName);

                if (relationship == null)
                {
                    ThrowExceptionIfDebugElseLogWarning("A dimension link defined for " + hasLinks.GetType().Name + " '" + hasLinks.Name + "' refers to dimension '" + dimensionLink.DimensionName + "' using a relationship named '" + dimensionLink.RelationshipName + "' which could not be found in the catalog for cube '" + catalogCube.Name + "'.");
                    continue;
                }

                // The parent spec, link and relationship are passed so a data dimension's table
                // gets an alias from GenerateDimensionTableAlias.
                var childQuerySpec = CreateDimensionQuerySpec(catalogDimension, olapDimension, reportSpec, schema, querySyntaxFactory, false, dimensionLink, relationship, isSchemaQuery, querySpec);

                // Attaching is postponed until every spec at this level exists, so the
                // prerequisite's spec can be found whatever its position in the list.
                if (!string.IsNullOrWhiteSpace(dimensionLink.PrerequisiteDimension))
                {
                    preReqQuerySpecList.Add(new PreReqQuerySpec { ChildSpec = childQuerySpec, PrerequisiteDimension = dimensionLink.PrerequisiteDimension, Relationship = relationship, DimensionLink = dimensionLink });
                }
                else
                {
                    querySpec.RegisterChildQuerySpec(childQuerySpec, relationship, schema.CatalogProvider);
                }

                // Runs for deferred specs too, before they have a parent.
                childQuerySpec.ExtractRequirementsFromSpec(catalogCube, calcDependencies, reportSpec.BucketingDimensions);

                createdQuerySpecs[olapDimension] = childQuerySpec;

                // Marked at once, so a later link to the same dimension, in this call or a deeper
                // one, is skipped.
                joinedDimensions.Add(olapDimension);
            }

            // Deferred specs are attached in sorted order. A deferred spec can itself be a
            // prerequisite, since createdQuerySpecs holds it either way.
            for (int i = 0; i < preReqQuerySpecList.Count; i++)
            {
                var preReqListItem = preReqQuerySpecList[i];
                // The match is an exact, case-sensitive comparison against the name part of each
                // joined dimension's unique name. The search covers dimensions joined by any call,
                // which is why two different errors follow. For example, a prerequisite joined by
                // an earlier call but not by this one is found here, but not in createdQuerySpecs.
                var matchedPrerequisiteDim = joinedDimensions.FirstOrDefault(d => NameUtils.ToName(d.UniqueName).Equals(preReqListItem.PrerequisiteDimension));

                if (matchedPrerequisiteDim != null)
                {
                    if (createdQuerySpecs.TryGetValue(matchedPrerequisiteDim, out var matchedQuerySpec))
                    {
                        matchedQuerySpec.RegisterChildQuerySpec(preReqListItem.ChildSpec, preReqListItem.Relationship, schema.CatalogProvider);
                    }
                    else
                    {
                        throw new InvalidOperationException($"A DimensionLink has a prerequisite dimension that cannot be found in the list of query specs.  Dimension: {preReqListItem.DimensionLink.DimensionName}, Prerequisite dimension: {preReqListItem.DimensionLink.PrerequisiteDimension}.");
                    }
                }
                else
                {
                    // Also reached when the prerequisite's own link was skipped, for example
                    // because its relationship was missing, and no other call joined it.
                    throw new InvalidOperationException($"A DimensionLink has a prerequisite dimension that cannot be found in the cube.  Dimension: {preReqListItem.DimensionLink.DimensionName}, Prerequisite dimension: {preReqListItem.DimensionLink.PrerequisiteDimension}.");
                }
            }

            // Only dimensions created in this call are descended into, so skipped or already
            // joined links do not recurse. Because each dimension joins once, the recursion ends
            // when no new dimension is reachable.
            foreach (var childDimensionLink in hasLinks.DimensionLinks)
            {
                var childOlapDimension = schema.GetDimension(reportSpec.CubeUniqueName, NameUtils.ToUniqueName(childDimensionLink.DimensionName));

                if (childOlapDimension != null && createdQuerySpecs.TryGetValue(childOlapDimension, out var childQuerySpec) && allCubeDims.TryGetValue(childDimensionLink.DimensionName, out var cd))
                {
                    // Only data dimensions carry their own dimension links; lookup dimensions stop
                    // the descent here.
                    if (cd is DataDimension catalogDim)
                    {
                        LoadDimensionLinksRecursive(childQuerySpec, catalogDim, joinedDimensions, measureGroup, calcDependencies, schema, reportSpec, catalogCube, isSchemaQuery, querySyntaxFactory, allCubeDims);
                    }
                }
            }

            // Child measure group specs share joinedDimensions, so a dimension already reached by
            // the parent group is not joined again under a child.
            if (querySpec is RelatableMeasureGroupQuerySpec mgQuerySpec)
            {
                mgQuerySpec.ChildQuerySpecs.OfType<RelatableMeasureGroupQuerySpec>().ForEach(c =>
                    LoadDimensionLinksRecursive(c, c.RelatableMeasureGroup, joinedDimensions, measureGroup, calcDependencies, schema, reportSpec, catalogCube, isSchemaQuery, querySyntaxFactory, allCubeDims)
                );
            }
        }

        public static void AddSelectColumns(SelectQuery query, QueryProperties properties, IEnumerable<ColumnAttributeDimension> selectClauseAttributes, Entity table, string catalogTableName, bool isSchemaQuery, Entity factTable)
        {
            foreach (var attribute in selectClauseAttributes)
            {
                AddSelectColumn(query, properties, table, catalogTableName, attribute, isSchemaQuery, factTable);
            }
        }

        public static void AddSelectColumn(SelectQuery query, QueryProperties properties, Entity table, string catalogTableName, ColumnAttributeDimension attribute, bool isSchemaQuery, Entity factTable)
        {
            // A null column means the attribute has no column for this table, and it is skipped
            // without a message.
            var column = attribute.DatabaseColumn(table, catalogTableName);

            if (column == null) return;

            // Substitution is attempted only when there are substitutions to look up.
            if (properties.PlanningHierarchySubstituteColumns.IsNotNullOrEmpty())
            {
                column = SubstitutePlanningHierarchyColumn(properties.PlanningHierarchySubstituteColumns, table, column, factTable);
            }

            query.QuerySyntaxFactory.Columns.AddColumnToQuery(query, column, properties, attribute, isSchemaQuery);
        }

        public static Column SubstitutePlanningHierarchyColumn(Dictionary<Column, CalculatedColumn> substitutions, Entity table, Column column, Entity factTable)
        {
            Column subCol = column;

            // A key matches on table name, table alias and column name together; the first match
            // wins.
            var cc = substitutions.Where(kvp => kvp.Key.Table.Name == table.Name && kvp.Key.Table.Alias == table.Alias && kvp.Key.ColumnName == column.ColumnName).Select(kvp => kvp.Value).FirstOrDefault();

            // Substitution happens only when the fact table is a Table. Otherwise, or with no
            // match, the original column is returned.
            if (cc != null && factTable is Table)
            {
                // The clone keeps the shared calculated column's expression unchanged. Only the
                // TSql expression has its placeholder replaced; for example, a fact alias of "f"
                // turns "%%FactTableAlias%%.Amount" into "f.Amount".
                var cc2 = (CalculatedColumn)cc.Clone();

                string ccExpr = cc2.Expressions[SqlDialect.TSql];
                cc2.Expressions[SqlDialect.TSql] = ccExpr.Replace("%%FactTableAlias%%", factTable.Alias);

                subCol = cc2;
            }

            return subCol;
        }

        public static void AddToMeasureGroupFilterQuery(QuerySpec querySpec, SelectQuery filterSubQuery, QueryProperties properties)
        {
            // A spec that filters nothing, itself or below, adds neither conditions nor a join to
            // the filter subquery.
            if (!querySpec.HasWhereClause && !querySpec.ChildrenHaveWhereClause) return;

            querySpec.WhereClauses.ForEach(w => filterSubQuery.Where(w));

            querySpec.AddJoin(filterSubQuery, properties);
        }

        public static void UpdateLinkCriteriaColumns(LinkCriteria linkCriteria, IRelatableQuerySpec querySpec, ICatalogProvider catalogProvider)
        {
            // Defaults to the spec's table unless the criterion names its own table. ColumnsEqual
            // ignores this default and uses its left and right table names instead.
            string catalogTableName = querySpec.CatalogTableName;

            var hasCatalogTable = linkCriteria as IHasTableName;

            if (hasCatalogTable != null && hasCatalogTable.TableName != null)
            {
                catalogTableName = hasCatalogTable.TableName;
            }

            var columnValue = linkCriteria as ColumnValue;
            if (columnValue != null)
            {
                columnValue.DatabaseColumn = DatabaseColumnRecursive(catalogTableName, columnValue.Column, querySpec, catalogProvider);
                return;
            }

            var columnsEqual = linkCriteria as ColumnsEqual;
            if (columnsEqual != null)
            {
                columnsEqual.LeftDatabaseColumn = DatabaseColumnRecursive(columnsEqual.LeftTableName, columnsEqual.LeftColumn, querySpec, catalogProvider);
                columnsEqual.RightDatabaseColumn = DatabaseColumnRecursive(columnsEqual.RightTableName, columnsEqual.RightColumn, querySpec, catalogProvider);
                return;
            }

            var betweenColumns = linkCriteria as BetweenColumns;
            if (betweenColumns != null)
            {
                // Range columns fall back to the spec's table and not to an overridden criterion
                // table, while the compared column uses catalogTableName.
                string rangeTableName = betweenColumns.RangeTableName ?? querySpec.CatalogTableName;

                betweenColumns.DatabaseColumn = DatabaseColumnRecursive(catalogTableName, betweenColumns.Column, querySpec, catalogProvider);
                betweenColumns.RangeStartDatabaseColumn = DatabaseColumnRecursive(rangeTableName, betweenColumns.RangeStartColumn, querySpec, catalogProvider);
                betweenColumns.RangeEndDatabaseColumn = DatabaseColumnRecursive(rangeTableName, betweenColumns.RangeEndColumn, querySpec, catalogProvider);
                return;
            }

            var isNull = linkCriteria as IsNull;
            if (isNull != null)
            {
                isNull.Column = DatabaseColumnRecursive(catalogTableName, isNull.ColumnName, querySpec, catalogProvider);
                return;
            }

            var isBlank = linkCriteria as IsBlank;
            if (isBlank != null)
            {
                isBlank.Column = DatabaseColumnRecursive(catalogTableName, isBlank.ColumnName, querySpec, catalogProvider);
                return;
            }

            // Any other criterion type ends here. RegisterChildQuerySpec's catch does not handle
            // this exception.
            throw new NotImplementedException("Unknown type: " + linkCriteria.GetType().Name + ".");
        }

        /// <summary>
        /// For example, Auto with a filtering child gives Inner, Auto without one gives Left, and
        /// Inner stays Inner either way.
        /// </summary>
        public static JoinType GetJoinType(JoinType joinType, bool childrenHaveWhereClause)
        {
            JoinType jt = joinType;

            // Only Auto is resolved here. An explicit join type from the relationship is always
            // kept as given.
            if (joinType == JoinType.Auto)
            {
                if (childrenHaveWhereClause)
                {
                    jt = JoinType.Inner;
                }
                else
                {
                    jt = JoinType.Left;
                }
            }

            return jt;
        }

        /// <summary>
        /// Creates a where clause using the column attribute dimension, the table, and the catalog table name that was passed in.
        /// Assumes that the column on the attribute dimension exists on the table that was passed in and that the attribute
        /// dimension is within the same measure group/table.
        /// </summary>
        public static IWhereClause PushWhereClause(ColumnAttributeDimension attribute, SingleDimensionSelection selection, Entity table, string catalogTableName, QuerySyntaxFactory querySyntaxFactory)
        {
            Contract.RequiresNotNull(attribute, "attribute");

            // Negate is carried over so an excluding selection still excludes after being moved
            // onto the attribute.
            SingleDimensionSelection sds = new SingleDimensionSelection(attribute) { Negate = selection.Negate };

            foreach (var m in selection.SelectedMembers)
            {
                // Members are cloned so the caller's selection keeps its own names and dimension.
                var nm = (Member)m.Clone();

                // Rebuilds the unique name under the attribute from the name part NameUtils.ToName
                // takes from the original.
                nm.UniqueName = attribute.CreateChildUniqueName(NameUtils.ToName(nm.UniqueName));
                nm.Dimension = attribute;

                sds.Add(nm);
            }

            // A single table entry makes the generated condition refer to the given table and
            // catalog name only.
            TableAndCatalogTableName[] tableNames = { new TableAndCatalogTableName(catalogTableName, table) };
            return SelectionQueryGeneration.ToQuery(sds, tableNames, querySyntaxFactory);
        }

        /// <summary>
        /// Returns all the dimensions covered in the columns and reportspec.
        /// </summary>
        public static UniqueList<Dimension> FindAllDimensions(OlapReportSpec reportSpec, CalculationDependencies calcDependencies, IEnumerable<BucketingDimension> bucketingDimensions)
        {
            var allDimensions = new UniqueList<Dimension>();

            // Collects dimensions from four sources: dimensions placed directly in column tuples,
            // dimensions of members in those tuples, calculation dependencies, and the dimensions
            // related to each bucketing dimension.
            var allTuples = reportSpec.ColumnDefinitions.Select(c => c.Tuple);

            allDimensions.AddRange(allTuples.ElementsOfType<Dimension>());
            allDimensions.AddRange(allTuples.ElementsOfType<Member>().Select(m => m.Dimension));

            allDimensions.AddRange(calcDependencies.RequiredDimensions);

            foreach (var bucketingDimension in bucketingDimensions)
            {
                allDimensions.AddRange(bucketingDimension.RelatedDimensions);
            }

            return allDimensions;
        }

        public static IRelatableQuerySpec CreateDimensionQuerySpec(Catalog.SerializedObjects.Dimensions.Dimension catalogDimension, QuasaRia.Core.Olap.Elements.Dimensions.Dimension olapDimension, OlapReportSpec reportSpec, SchemaProvider schema, QuerySyntaxFactory querySyntaxFactory, bool isTopLevel, DimensionLink dimLink, Relationship relationship, bool isSchemaQuery, IRelatableQuerySpec parentQuerySpec)
        {
            Contract.RequiresNotNull(catalogDimension, "catalogDimension");

            // Data dimensions get a DataDimensionQuerySpec. The `as` cast passes null if the OLAP
            // dimension is not a data dimension.
            if (catalogDimension is DataDimension dataDim)
            {
                var ddQS = new DataDimensionQuerySpec(dataDim, olapDimension as QuasaRia.Core.Olap.Elements.Dimensions.DataDimension, reportSpec, schema, querySyntaxFactory, isTopLevel);

                ddQS.IsSchemaQuery = isSchemaQuery;

                // Top-level calls pass no parent, link or relationship, so the table keeps the
                // alias the spec constructor gave it.
                if (parentQuerySpec != null && relationship != null && dimLink != null)
                {
                    ddQS.Table.Alias = querySyntaxFactory.GenerateDimensionTableAlias(parentQuerySpec, ddQS, dimLink, relationship);
                }

                return ddQS;
            }
            else if (catalogDimension is LookupDimension)
            {
                // Lookup specs get no alias here and, as RegisterChildQuerySpec shows, no resolved
                // link columns.
                return new LookupDimensionQuerySpec(olapDimension as QuasaRia.Core.Olap.Elements.Dimensions.Lookups.LookupDimension, reportSpec, schema, querySyntaxFactory);
            }
            else
            {
                throw new NotImplementedException("Unknown dimension type: '" + catalogDimension?.GetType().FullName + "'");
            }
        }

        /// <summary>
        /// With a dimension given, selects the maximum of its column under the alias
        /// "RequiredMeasure"; with null, the query is unchanged.
        /// </summary>
        public static void AddFakeMeasureToQuery(AttributeDimension fakeMeasureInjectionDimension, Entity table, SelectQuery query)
        {
            if (fakeMeasureInjectionDimension != null)
            {
                Column column = new Column(table, fakeMeasureInjectionDimension.ColumnName);

                query.Select(column, "RequiredMeasure", SetFunction.Max);
            }
        }

        /// <summary>
        /// Asks the given spec first, then each ancestor in turn. For example, a column found only
        /// on the grandparent's table is returned after two misses. If no ancestor has it, the call
        /// made past the root throws.
        /// </summary>
        private static Column DatabaseColumnRecursive(string catalogTableName, string columnName, IRelatableQuerySpec querySpec, ICatalogProvider catalogProvider)
        {
            Column column = null;

            if (querySpec != null)
            {
                column = querySpec.DatabaseColumn(catalogProvider, catalogTableName, columnName);

                if (column == null)
                {
                    column = DatabaseColumnRecursive(catalogTableName, columnName, querySpec.ParentQuerySpec, catalogProvider);
                }
            }

            if (column == null)
            {
                throw new RequiredColumnNotFoundException(catalogProvider.SchemaIdentifier(), catalogTableName, columnName);
            }

            return column;
        }

        /// <summary>
        /// In debug mode the problem stops query generation; otherwise only a warning, without an
        /// exception, is logged.
        /// </summary>
        private static void ThrowExceptionIfDebugElseLogWarning(string msg)
        {
            if (RuntimeInfo.ConfigurationMode.IsDebug)
            {
                throw new InvalidOperationException(msg);
            }
            else
            {
                IocContainer.Instance.Get<IOldLogger>().Warn<QuerySpecHelper>(msg, null);
            }
        }

        /// <summary>
        /// Holds everything needed to attach a spec once its prerequisite dimension's spec exists.
        /// </summary>
        private class PreReqQuerySpec
        {
            public IRelatableQuerySpec ChildSpec { get; set; }
            public Relationship Relationship { get; set; }
            public string PrerequisiteDimension { get; set; }
            public DimensionLink DimensionLink { get; set; }
        }
    }
}
