/*
 * Turns a select query into a JSON command for a gateway data source. The command holds the
 * query's ordinary SQL text and parameters, plus a list of ERP tables to fetch, each with
 * endpoints, column types, filters and attached lookup tables. ToQuery first assigns the
 * gatewayDataSource field, which the private helpers then read, so they only work inside that
 * call. Joins decide which tables become ERP tables and how lookup tables hang off them. OR-shaped
 * where clauses become filters or lookup tables through ConditionClauseToAPI, which calls the
 * abstract ToDataSourceString that subclasses supply.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Columns.Calculated;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway.Models;
using QuasaRia.Core.Data.Connections.DataSources.Errors;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Gateway.GatewayQuerySyntax.Joins;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Columns;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where.Blanks;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where.Conjunctions;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where.Nulls;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where.Between;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where.Wildcards;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Columns;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Joins;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Between;
using QuasaRia.Core.Serialization;
using Newtonsoft.Json;
using QuasaRia.Core.Extensions;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Gatway.GatewayQuerySyntax
{
    /// <summary>
    /// Base for gateway select queries; subclasses supply only the filter rendering through
    /// ToDataSourceString and inherit the SQL generation of SqlSelectQuery.
    /// </summary>
    public abstract class GatewaySelectQuery : SqlSelectQuery
    {
        /// <summary>
        /// Assigned at the start of ToQuery; the helpers use it for metadata lookups, dependency
        /// expansion and exception messages, so they depend on that assignment.
        /// </summary>
        protected GatewayDataSource gatewayDataSource;
        /// <summary>
        /// Holds the collection passed to the latest ToQuery call.
        /// </summary>
        private QueryParameterCollection parameterCollection;


        /// <summary>
        /// Returns serialized JSON rather than SQL. ERP tables are only built when the query
        /// selects columns and is either a normal query or a schema query over a table cached on
        /// start; otherwise the command carries just the SQL and parameters.
        /// </summary>
        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            var gatewayQuery = new GatewayQueryCommandModel();

            this.parameterCollection = parameterCollection;

            /* Only a gateway data source is allowed for this data query type */
            if ((gatewayDataSource = dataSource as GatewayDataSource) == null)
            {
                // The data source name is passed along so the error identifies which source was
                // used.
                throw new DataSourceException("GatewaySelectQuery.ToQuery can only be used with an GatewayDataSource", dataSource.Name);
            }
            // Set only for schema queries whose from entity is cached on start, so those schema
            // queries still build ERP tables below.
            var isFactTable = false;

            // Aliases of views whose tables are served whole; these later take every
            // non-calculated metadata column instead of only the selected ones.
            var servedTables = new List<string> { };
            // The from entity always starts as the first ERP table, with one endpoint per
            // referenced table when it is a view.
            var erpQueryTables = new List<GatewayErpTable>
            {
                new GatewayErpTable
                {
                    TableName = FromTable.Name,
                    TableAlias = FromTable.Alias,
                    Endpoints = Endpoints(FromTable)
                }
            };

            switch (FromTable)
            {
                case View view:
                    // A view with any endpoint marked DontCache clears the list, so the from view
                    // is not fetched as an ERP table.
                    if (view.ReferencedTableEndpoints.Any(rte => rte.Cache == CacheBehaviourEnum.DontCache))
                    {
                        erpQueryTables = new List<GatewayErpTable>();
                    }
                    servedTables.Add(FromTable.Alias);
                    // For a view, one endpoint cached on start is enough to treat it as a fact
                    // table in a schema query.
                    isFactTable = IsSchemaQuery && view.ReferencedTableEndpoints.Any(rte => rte.Cache == CacheBehaviourEnum.OnStart);
                    break;

                case Table table:
                    isFactTable = IsSchemaQuery && table.Cache == CacheBehaviourEnum.OnStart;
                    break;
            }

            if (HasSelectColumns && (!IsSchemaQuery || isFactTable))
            {
                //join criteria will tell us exactly what tables need to be included to the distinct values, "to" is to table and "on" is join criteria
                foreach (var join in joins)
                {
                    // Only join targets cached on start become extra ERP tables; other targets can
                    // still appear as lookup tables built from the where clauses.
                    switch (join.To)
                    {
                        case View fromView:
                            // A view qualifies when any of its referenced endpoints is cached on
                            // start; otherwise it is skipped entirely, including servedTables.
                            if (!fromView.ReferencedTableEndpoints.Any(rte => rte.Cache == CacheBehaviourEnum.OnStart))
                            {
                                continue;
                            }

                            erpQueryTables.Add(new GatewayErpTable
                            {
                                TableName = fromView.Name,
                                TableAlias = fromView.Alias,
                                Endpoints = Endpoints(fromView)
                            });
                            // Joined views are marked as served so they also receive their full
                            // column list later.
                            servedTables.Add(fromView.Alias);

                            break;

                        case Table fromTable:
                            if (fromTable.Cache == CacheBehaviourEnum.OnStart)
                            {
                                erpQueryTables.Add(new GatewayErpTable
                                {
                                    TableName = fromTable.Name,
                                    TableAlias = fromTable.Alias,
                                    Endpoints = Endpoints(fromTable)
                                });
                            }
                            break;
                    }
                }

                //convert the where clauses to lookup tables with the syntax used by gateway
                var filteringLookupTables = MultiDimensionalConditionalClauseListToAPI(whereClauses, erpQueryTables);

                // Maps each join target to the alias of the table it joins from. A target that
                // appears in more than one join keeps the parent from the last of them.
                var mappedErpQueries = new Dictionary<Entity, string>();

                foreach (var join in joins)
                {
                    mappedErpQueries[join.To] = ParentTable(join);
                }

                foreach (var join in joins)
                {
                    // The parent may be an ERP table itself or a lookup table already attached to
                    // one. Joins are processed in order, so for f→a→b the lookup for a must be
                    // attached before b's join can find its parent inside f's lookup list.
                    var parentOfJoin = mappedErpQueries[join.To];

                    var fromTable = erpQueryTables.FirstOrDefault(et => et.TableAlias == parentOfJoin ||
                                                                 et.FilteringLookupTables.Any(flt => flt.TableAlias == parentOfJoin));

                    if (fromTable != null)
                    {
                        // Throws if no criterion names a from table; only criteria starting from
                        // FromTable produce fields.
                        var joinFields = BuildLookupJoinFieldsWithTypes(join);

                        // A join target has a lookup table only when an OR where clause on a
                        // non-ERP table created one; otherwise only column types are recorded.
                        var lookupTable = filteringLookupTables.FirstOrDefault(fq => fq.TableAlias == join.To.Alias);

                        if (lookupTable != null)
                        {
                            lookupTable.ParentTableAlias = parentOfJoin;
                            lookupTable.JoinFields = joinFields;
                            fromTable.FilteringLookupTables.Add(lookupTable);
                        }

                        // Fact columns are typed only on the ERP table that is the direct parent,
                        // not when the parent is a nested lookup table.
                        if (fromTable.TableAlias == parentOfJoin)
                        {
                            foreach (var joinField in joinFields)
                            {
                                fromTable.ColumnTypes[joinField.FactColumn] = joinField.DataType;
                            }
                        }

                        // A target cached on start is itself an ERP table, so its lookup-side join
                        // columns need types too.
                        if (join.To is Table tableJoin
                            && tableJoin.Cache == CacheBehaviourEnum.OnStart)
                        {
                            var lookupQuery = erpQueryTables.FirstOrDefault(et => et.TableAlias == join.To.Alias);

                            foreach (var jF in joinFields)
                            {
                                lookupQuery.ColumnTypes[jF.LookupColumn] = jF.DataType;
                            }
                        }
                    }
                }

                // Every ERP table after the first must be reached from the header through an OData
                // navigation property; its navigation and parameter are copied onto the table.
                if (erpQueryTables.Count > 1)
                {
                    foreach (var table in erpQueryTables.Skip(1))
                    {
                        var join = joins.OfType<ODataSqlJoin>().FirstOrDefault(j => j.To.Alias == table.TableAlias);

                        // Covers both a join that is not an ODataSqlJoin and one with an empty
                        // navigation.
                        if (string.IsNullOrEmpty(join?.Navigation))
                            throw new NotImplementedException($"GatewayQuerySelect: Only support links to header tables using navigation properties: {table.TableAlias}");

                        table.Navigation = join.Navigation;
                        table.Parameter = join.Parameter;
                    }
                }

                // Collects column name to data source type name per ERP table and adds the table
                // to the command; the type names are full .NET type names.
                foreach (var erpQuery in erpQueryTables)
                {
                    var tableColumns = new Dictionary<string, string>();

                    // Tables served through a view take every non-calculated column of that
                    // view's metadata rather than just the selected ones.
                    if (servedTables.Contains(erpQuery.TableAlias))
                    {
                        // A served alias is either the from entity or the target of a join; First
                        // throws if neither matches.
                        Entity servedEntity = erpQuery.TableAlias == FromTable.Alias ? FromTable : joins.First(jn => jn.To.Alias == erpQuery.TableAlias).To;
                        foreach (var column in gatewayDataSource.GetEntityMetaData(servedEntity).Columns)
                        {
                            if (!(column is CalculatedColumn))
                                tableColumns[column.ColumnName] = column.DataSourceDataType.FullName;
                        }
                    }
                    else
                    {
                        // Aggregated columns of either kind; they are reused for every ERP table
                        // and also excluded from the other columns below.
                        var aggregatedColumns = selectColumns
                            .Where(sc => sc is AggregatedColumn || sc is SqlAggregatedColumn);

                        if (aggregatedColumns.Any())
                        {
                            // All aggregates must come from one table: a sum on alias "f" and a
                            // count on alias "g" throws here.
                            var fromTableAlias = aggregatedColumns.ElementAt(0).Table.Alias;

                            if (!aggregatedColumns.All(c => c.Table.Alias == fromTableAlias))
                                throw new FeatureNotSupportedInDataSourceException(
                                    "Gateway API: Aggregated columns from multiple fact tables not supported", gatewayDataSource.Name);

                            // Only aggregates belonging to the current ERP table contribute
                            // columns.
                            foreach (var column in aggregatedColumns.Where(ac => ac.Table.Alias == erpQuery.TableAlias))
                            {
                                // A calculated column is not fetched itself; the source columns it
                                // depends on are requested instead.
                                if (column.IsCalculated)
                                {
                                    foreach (var c in ((CalculatedColumn)column.DataColumn).DependsOnColumns(gatewayDataSource))
                                    {
                                        tableColumns[c.ColumnName] = c.DataSourceDataType.FullName;
                                    }

                                    continue;
                                }

                                tableColumns[column.ColumnName] = column.DataColumn.DataSourceDataType.FullName;
                            }
                        }

                        // Except also removes duplicate column entries, since it returns distinct
                        // elements.
                        var otherColumns = selectColumns
                            .Where(c => c.Table.Alias == erpQuery.TableAlias)
                            .Except(aggregatedColumns)
                            .ToList();

                        if (otherColumns.Any())
                        {
                            foreach (var column in otherColumns)
                            {
                                if (column.IsCalculated)
                                {
                                    foreach (var c in ((CalculatedColumn)column.DataColumn).DependsOnColumns(gatewayDataSource))
                                    {
                                        tableColumns[c.ColumnName] = c.DataSourceDataType.FullName;
                                    }

                                    continue;
                                }

                                tableColumns[column.ColumnName] = column.DataColumn.DataSourceDataType.FullName;
                            }
                        }
                    }

                    // Merges into types already recorded from join fields and filters; a matching
                    // name is overwritten with the selected column's type.
                    foreach (var add in tableColumns)
                    {
                        erpQuery.ColumnTypes[add.Key] = add.Value;
                    }

                    gatewayQuery.ErpTables.Add(erpQuery);
                }
            }

            // The ordinary SQL is still generated by the base class and sent alongside the ERP
            // tables.
            gatewayQuery.Sql = base.ToQuery(dataSource, parameterCollection);

            // Each parameter in the collection is copied as a plain name and value pair.
            parameterCollection.Parameters.ForEach(p => gatewayQuery.SqlParameters.Add(new GatewayQueryParameter
            {
                Name = p.ParameterName,
                Value = p.VariantValue
            }));

            return new GenericJsonSerializer<GatewayQueryCommandModel>().Serialize(gatewayQuery);
        }

        /// <summary>
        /// A table yields one endpoint; a view yields one per referenced table endpoint; any other
        /// entity yields an empty list.
        /// </summary>
        private List<TableEndpoint> Endpoints(Entity entity)
        {
            var result = new List<TableEndpoint>();

            switch (entity)
            {
                case Table table:
                    result.Add(new TableEndpoint
                    {
                        TableName = table.Name,
                        Endpoint = table.Endpoint,
                        Cache = table.Cache
                    });
                    break;

                case Data.Entities.View view:
                    view.ReferencedTableEndpoints
                        .ForEach(rte =>
                        {
                            result.Add(new TableEndpoint
                            {
                                TableName = rte.TableName,
                                Endpoint = rte.Endpoint,
                                Cache = rte.Cache
                            });
                        });
                    break;
            }

            return result;
        }

        /// <summary>
        /// Finds the alias of the table a join starts from. Every criterion is scanned and later
        /// matches overwrite earlier ones, so the last column-to-column criterion wins. For f.id =
        /// l.id the result is "f".
        /// </summary>
        private string ParentTable(Join join)
        {
            var result = string.Empty;

            foreach (var joinCondition in join.On)
            {
                switch (joinCondition)
                {
                    case OnColumns clause:
                        result = clause.Left.Table.Alias;
                        break;

                    default:
                        // Any criterion other than a column pair falls back to the first
                        // between-columns criterion in the whole join, using the alias of its
                        // compared column.
                        var between = join.On.FirstOrDefault(cr => cr is SqlBetweenColumns) as SqlBetweenColumns;

                        if (between != null)
                        {
                            result = between.Column.Table.Alias;
                        }
                        break;
                }
            }

            // Throws when no criterion names a starting table, for example a join made only of
            // constant comparisons.
            if (string.IsNullOrEmpty(result))
            {
                throw new FeatureNotSupportedInDataSourceException(
                    $"At least one join criteria must be between the two tables to identify the 'from' table: {join}",
                    gatewayDataSource.Name);
            }

            return result;
        }

        /// <summary>
        /// Renders one where clause on one column in the gateway filter syntax; used for filters
        /// placed directly on ERP tables.
        /// </summary>
        protected abstract string ToDataSourceString(IWhereClause whereClause, Column column);

        /// <summary>
        /// Builds the fact-to-lookup field pairs of a join. Only criteria whose starting alias
        /// equals FromTable.Alias produce fields, although any starting alias counts as found.
        /// </summary>
        private List<GatewayJoinField> BuildLookupJoinFieldsWithTypes(Join join)
        {
            var foundFromTable = false;
            var fromSlices = new List<GatewayJoinField> { };

            foreach (var criteria in join.On)
            {
                string fromTableAlias = null;

                switch (criteria)
                {
                    case OnColumns clause:
                        fromTableAlias = clause.Left.Table.Alias;
                        foundFromTable = true;
                        break;

                    // The alias again comes from the first between-columns criterion of the join,
                    // while the current criterion is still the one converted below.
                    default:
                        // SQL join criteria  
                        var between = join.On
                            .FirstOrDefault(cr => cr is SqlBetweenColumns) as SqlBetweenColumns;

                        if (between != null)
                        {
                            fromTableAlias = between.Column.Table.Alias;

                            foundFromTable = true;
                        }
                        break;
                }

                if (fromTableAlias != null
                    && fromTableAlias == FromTable.Alias)
                {
                    JoinCriteriaToAPI(fromTableAlias, criteria, fromSlices);
                }
            }

            // Same rule as ParentTable: a join with no identifiable starting table cannot be
            // expressed.
            if (!foundFromTable)
            {
                throw new FeatureNotSupportedInDataSourceException($"At least one join criteria must be between the two tables to identify the 'from' table: {join}", gatewayDataSource.Name);
            }

            return fromSlices;
        }

        /// <summary>
        /// Appends at most one join field per criterion; a column pair whose left side is not the
        /// parent, or a constant comparison, adds nothing.
        /// </summary>
        private void JoinCriteriaToAPI(string parentTableAlias, IWhereClause criteria, List<GatewayJoinField> joinFields)
        {
            GatewayJoinField joinField = null;
            switch (criteria)
            {
                case OnColumns clause:
                    // Reverse order for LookupJoinFields
                    if (clause.Left.Table.Alias == parentTableAlias)
                    {
                        joinField = new GatewayJoinField();
                        joinField.FactColumn = clause.Left.ColumnName;
                        joinField.LookupColumn = clause.Right.ColumnName;
                        // The type comes from the fact-side column.
                        joinField.DataType = clause.Left.DataSourceDataType.FullName;
                    }
                    
                    break;

                case OnValue _:
                    break;

                // For a between join, the fact column is matched against the range's start column;
                // the end column is not used.
                case BetweenColumns clause:
                    joinField = new GatewayJoinField();
                    joinField.FactColumn = clause.Column.ColumnName;
                    joinField.LookupColumn = clause.StartColumn.ColumnName;
                    joinField.DataType = clause.Column.DataSourceDataType.FullName;
                    break;

                default:
                    // Any other criterion type stops the whole conversion.
                    throw new FeatureNotSupportedInDataSourceException($"Gateway API: Unsupported join criteria : {criteria}", gatewayDataSource.Name);
            }

            if(joinField != null)
                joinFields.Add(joinField);
        }

        /// <summary>
        /// Converts each where clause in turn and keeps only those that produce a lookup table.
        /// </summary>
        private List<GatewaySqlTable> MultiDimensionalConditionalClauseListToAPI(List<IWhereClause> whereClauses, List<GatewayErpTable> erpQueryTables)
        {
            var clauses = new List<GatewaySqlTable>();

            foreach (var whereClause in whereClauses)
            {
                var clauseList = SingleDimConditionalClauseToAPI(whereClause, erpQueryTables);

                if (clauseList != null)
                {
                    clauses.Add(clauseList);
                }
            }

            return clauses;
        }

        /// <summary>
        /// Only OR clauses are converted; any other top-level clause returns null and produces no
        /// lookup table.
        /// </summary>
        private GatewaySqlTable SingleDimConditionalClauseToAPI(IWhereClause clause, List<GatewayErpTable> erpQueryTables)
        {
            GatewaySqlTable ret = null;

            if (clause is SqlOr)
            {
                var multipleValues = ((SqlOr)clause).Clauses;

                ret = ConditionClauseToAPI(multipleValues, erpQueryTables);
            }

            return ret;
        }

        /// <summary>
        /// Converts the members of one OR group. If the group's first column belongs to an ERP
        /// table, the group becomes a filter string on that table and null is returned; otherwise a
        /// new lookup table carrying SQL where text is returned.
        /// </summary>
        private GatewaySqlTable ConditionClauseToAPI(IEnumerable<IWhereClause> whereClauses, List<GatewayErpTable> erpQueryTables)
        {
            GatewaySqlTable ret = null;
            var filters = whereClauses.ToList();
            // A fresh collection keeps the parameters of this lookup's SQL separate from the main
            // query's collection.
            var parameterCollection = new QueryParameterCollection(gatewayDataSource);
            var columns = new List<Column>();

            foreach (var filter in filters)
            {
                // Stays null for conjunctions and negations, so they add no column, and the column
                // list keeps positions aligned with filters.
                Column column = null;
                switch (filter)
                {
                    case SqlConjunction conjunction:
                        ret = ConjunctionToAPI(conjunction, erpQueryTables);
                        break;

                    case SqlNot sqlNot:
                        ret = ConditionClauseToAPI(new[] { sqlNot.Clause }, erpQueryTables);
                        if (ret != null)
                        {
                            // The negated result keeps only its first where clause, wrapped in
                            // NOT.
                            ret.SqlWhereClauses = new List<string>( new [] { $"NOT ({ret.SqlWhereClauses.FirstOrDefault()})" } );
                        }
                        break;

                    case SqlOnColumns sqlOnColumns:
                        throw new FeatureNotSupportedInDataSourceException(
                            "Gateway API: Unsupported where clause structure - column x = column y", gatewayDataSource.Name);

                    case SqlOnMultipleValues onMultipleValues:
                        column = onMultipleValues.Column;
                        break;
                    case SqlOnValue onValue:
                        column = onValue.Column;
                        break;
                    case SqlBetweenMembers betweenMembers:
                        column = betweenMembers.CodeColumn;
                        break;
                    case SqlOnWildcardValue wildcardValue:
                        column = wildcardValue.CodeColumn;
                        break;
                    case SqlIsNull isNull:
                        column = isNull.Column;
                        break;
                    case SqlIsBlank isBlank:
                        column = isBlank.Column;
                        break;
                    default:
                        throw new FeatureNotSupportedInDataSourceException(
                            "Gateway API: Unsupported where clause structure", gatewayDataSource.Name);
                }

                columns.Add(column);
            }

            // OfType skips null entries, so the first column found decides the target table for
            // the whole group.
            var j = columns.OfType<Column>().FirstOrDefault();

            if (j != null)
            {
                var tableAlias = j.Table.Alias;

                var lookupTable = erpQueryTables.FirstOrDefault(t => t.TableAlias == tableAlias);

                if (lookupTable != null)
                {
                    var sb = new StringBuilder();

                    // Filters on one ERP table are joined with " or " and the column types are
                    // recorded, so the table fetches the filtered columns.
                    for (var i = 0; i < columns.Count; ++i)
                    {
                        var column = columns[i];
                        if (column != null)
                        {
                            var columnClause = filters[i];

                            if (sb.Length > 0)
                            {
                                sb.Append(" or ");
                            }

                            sb.Append(ToDataSourceString(columnClause, column));

                            lookupTable.ColumnTypes[column.ColumnName] = column.DataSourceDataType.FullName;
                        }
                    }

                    var filter = sb.ToString();

                    // The count includes null entries, so a group with one column and one
                    // conjunction is still parenthesized.
                    if (columns.Count > 1)
                    {
                        filter = $"({filter})";
                    }

                    // Separate OR groups on the same table are combined with " and ": filters "a =
                    // 1" then "(b = 2 or b = 3)" become "a = 1 and (b = 2 or b = 3)".
                    if (lookupTable.Filter.Length > 0)
                    {
                        lookupTable.Filter += " and " + filter;
                    }
                    else
                    {
                        lookupTable.Filter = filter;
                    }
                }
                else
                {
                    // Any result from a conjunction or negation in this group is replaced here
                    // when a column was found.
                    ret = new GatewaySqlTable { TableAlias = j.Table.Alias, TableName = j.Table.Name };

                    var sb = new StringBuilder();

                    for (var i = 0; i < columns.Count; ++i)
                    {
                        var column = columns[i];

                        // The separator is added only between clauses that have a column.
                        if (column != null)
                        {
                            if (sb.Length > 0)
                            {
                                sb.Append(" or ");
                            }

                            // Lookup tables get standard SQL from the clause itself, with values
                            // bound into the local parameter collection.
                            sb.Append(filters[i].ToQuery(gatewayDataSource, parameterCollection));
                        }
                    }

                    ret.SqlWhereClauses.Add(sb.ToString());

                    // The parameters collected while rendering are copied onto the lookup table as
                    // name and value pairs.
                    parameterCollection.Parameters.ForEach(p => ret.SqlParameters.Add(new GatewayQueryParameter
                    {
                        Name = p.ParameterName,
                        Value = p.VariantValue
                    }));
                }
            }

            return ret;
        }

        /// <summary>
        /// Accepts at most one clause; an empty conjunction returns null and a single clause
        /// returns its converted result.
        /// </summary>
        private GatewaySqlTable ConjunctionToAPI(SqlConjunction conjunction, List<GatewayErpTable> erpQueryTables)
        {
            GatewaySqlTable ret = null;

            if (conjunction.Clauses.Count > 1)
            {
                throw new FeatureNotSupportedInDataSourceException(
                    "Gateway API: Unsupported where clause structure - conjunction", gatewayDataSource.Name);
            }

            foreach (var clause in conjunction.Clauses)
            {
                var sqlWhereClause = ConditionClauseToAPI(new[] { clause }, erpQueryTables);

                if (clause == conjunction.Clauses.First())
                {
                    ret = sqlWhereClause;
                }
            }

            return ret;
        }
    }
}
