/*
 * Turns the select query's columns, source entity, joins, WHERE clauses and ordering into a BAQ
 * definition, which ToQuery returns as JSON. ToQuery creates one main sub-query and stores its ID
 * in subQueryGuid. Every later step attaches tables, relations, columns and condition rows to that
 * sub-query through the shared baq field, so the helper methods depend on ToQuery having set baq,
 * the data source and the parameters. User-defined fields are redirected onto companion tables
 * joined by SysRowID to ForeignSysRowID, views become nested sub-queries, and WHERE clauses are
 * flattened into ordered condition rows with parentheses, And/Or connectors and negation flags,
 * while OR groups the rows cannot express are rendered as text inside a single row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Epicor.EpicorQuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Columns;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Between;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Joins;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Columns;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Joins;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where.Between;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where.Blanks;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where.Conjunctions;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where.Nulls;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where.Wildcards;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Columns.Api.Epicor;
using QuasaRia.Core.Data.Columns.Calculated;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources;
using QuasaRia.Core.Data.Connections.DataSources.Errors;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Epicor;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Collections;
using QuasaRia.Core.IoC;
using IO.Swagger.Model;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Epicor.EpicorQuerySyntax
{
    /// <summary>
    /// Keeps its BAQ-building state in instance fields that ToQuery fills, so the helper methods
    /// rely on ToQuery having run on the same instance.
    /// </summary>
    public class EpicorSelectQuery : SelectQuery
    {
        /// <summary>
        /// Entities added to the BAQ as real database tables by AddEntityToBAQ; views are not
        /// recorded here. SingleDimConditionalClauseToAPI searches this list to find a condition
        /// row's table by alias.
        /// </summary>
        private UniqueList<Entity> tables = new UniqueList<Entity>();
        /// <summary>
        /// Companion tables for user-defined fields, each a clone of its base table renamed with
        /// TableNameWithUD and re-aliased with TableAliasWithUD; AddUDTableIfRequired finds entries
        /// by that companion name.
        /// </summary>
        private UniqueList<Entity> udTables = new UniqueList<Entity>();
        private string defaultCompany = null;
        private string queryName = null;
        /// <summary>
        /// ID of the BAQ's main sub-query, replaced in ToQuery with the ID returned by AddSubquery;
        /// every table, column, relation and condition row is attached to the sub-query with this
        /// ID.
        /// </summary>
        private Guid subQueryGuid = new Guid();
        /// <summary>
        /// Set from the data source argument at the start of ToQuery and used by the helpers for
        /// column lookup, Epicor type mapping and error messages.
        /// </summary>
        private EpicorServiceLayerDataSource epicorServiceLayerDataSource = null;
        /// <summary>
        /// The parameters passed to ToQuery; the AsOfDate substitution, calculated-column rendering
        /// and NestedConditionClauseToAPIExpression read from it.
        /// </summary>
        private QueryParameterCollection parameterCollection = null;
        /// <summary>
        /// The BAQ under construction; it stays null until ToQuery passes its select-column check,
        /// so the public translation methods need a prior ToQuery call on this instance.
        /// </summary>
        private EpicorBAQ baq;

        public override QuerySyntaxFactory QuerySyntaxFactory
        {
            // Each access creates a new factory instance.
            get { return new EpicorQuerySyntaxFactory(); }
        }

        public EpicorSelectQuery() { }

        /// <summary>
        /// Builds the BAQ in a fixed order: main sub-query, source entity, companion tables for
        /// user-defined fields, joins, group-by, columns, ordering, WHERE rows and finally the rows
        /// derived from join criteria, then serialises it. With no select columns it returns an
        /// empty string and creates no BAQ.
        /// </summary>
        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            string query = String.Empty;
            this.parameterCollection = parameterCollection;

            // Any other data source type is rejected before any state is built; the cast result is
            // kept in a field because every helper uses it.
            this.epicorServiceLayerDataSource = dataSource as EpicorServiceLayerDataSource;
            if (this.epicorServiceLayerDataSource == null)
            {
                throw new DataSourceException("EpicorSelectQuery.ToQuery can only be used with an EpicorServiceLayerDataSource", dataSource.Name);
            }

            if (this.HasSelectColumns)
            {
                // A select column that is itself a CalculatedColumn is refused; columns that only
                // report IsCalculated are handled later by SelectColumnListToAPI.
                if (selectColumns.OfType<CalculatedColumn>().Any())
                {
                    throw new FeatureNotSupportedInDataSourceException("Catalog Calculated Columns", epicorServiceLayerDataSource.Name);
                }

                // Define the BAQ and start a new sub-query in it
                this.defaultCompany = this.epicorServiceLayerDataSource.DefaultCompany;
                string username = epicorServiceLayerDataSource.Username;
                // The name is the prefix RQ plus seven characters of subQueryGuid's text starting
                // at index 1, passed through the data source's MakeBAQName; it reads subQueryGuid
                // before the field is replaced below.
                this.queryName = this.epicorServiceLayerDataSource.MakeBAQName("RQ" + subQueryGuid.ToString().Substring(1, 7));

                // Define a new BAQ
                baq = new EpicorBAQ(this.defaultCompany, this.queryName, username, "Report Query", true);
                // Add the query name to the query parameters so it can be used dynamically by the end user
                parameterCollection.AddParameter("FCQ", new Variant(this.queryName), typeof (string));
                // The sub-query ID is captured before any table or column is added, because every
                // later BAQ call passes subQueryGuid to address the main sub-query.
                var subQuery = baq.AddSubquery("MainQuery", "TopLevel");
                subQueryGuid = subQuery.SubQueryID.GetValueOrDefault();

                // Add the primary view/table to the query and root the query on it
                if (this.FromTable != null)
                {
                    // The source entity is added before any joined entity and before the companion
                    // tables.
                    AddEntityToBAQ(this.FromTable, baq);
                }

                // Runs before the join loop so that the inner joins it appends to this.joins for
                // companion tables are translated by that loop; it also uses FromTable and baq,
                // which are set by now.
                AddUserDefinedFieldTables();

                // Add the extended joins
                List<IceTablesetsQueryWhereItemDesignerRow> joinClauseExtensions = new List<IceTablesetsQueryWhereItemDesignerRow>();
                // Collects Alias.Column names of columns that calculated join fields depend on;
                // JoinCriteriaToAPI fills it.
                UniqueList<string> joinGroupByColumns = new UniqueList<string>();
                // Each join adds its target entity, a relation and relation fields; criteria that
                // cannot be relation fields come back as condition rows in joinClauseExtensions.
                foreach (var join in this.joins)
                {
                    JoinToAPI(baq, joinClauseExtensions, joinGroupByColumns, join);
                }

                // In Epicor the BAQ engine will add an all-column group by if you don't specify group by criteria
                var groupBy = joinGroupByColumns.Except(this.selectColumns.Select(sc => sc.DataColumn.Table.Name + "." + sc.DataColumn.ColumnName));
                if (groupBy.Any())
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (var column in groupBy)
                    {
                        sb.Append(column + ", ");
                    }
                    sb.Remove(sb.Length-2, 2);
                    baq.AddGroupByExpression(subQueryGuid, sb.ToString());
                }

                // Add the column list
                SelectColumnListToAPI(baq);

                // Each order-by column is added to the main sub-query by its table alias and
                // column name.
                foreach(var column in orderByColumns)
                {
                    baq.AddOrderByColumn(subQueryGuid, column.Table.Alias, column.ColumnName, true);
                }

                // Add the where clause
                if (this.whereClauses.Any())
                {
                    // Top-level WHERE clauses become rows with criteria type 0; join-derived rows
                    // use type 2 and are appended after them, so WHERE rows come first in the
                    // list.
                    this.MultiDimensionalConditionalClauseListToAPI(this.whereClauses, baq.WhereClauseList, 0);
                }

                // Add the extended join clauses
                baq.WhereClauseList.AddRange(joinClauseExtensions);

                // Serialises the completed BAQ; the same BAQ object stays in the baq field.
                query = baq.ToJson();
            }

            return query;
        }

        /// <summary>
        /// Moves every selected user-defined field onto a companion table joined to its base table,
        /// because such fields are read from that table. A user-defined field in the WHERE clause
        /// gets that companion table and join as well.
        /// </summary>
        private void AddUserDefinedFieldTables()
        {
            // Only plain columns are examined, excluding aggregated and calculated select columns.
            // ToList takes a snapshot, which the second loop needs because it removes from and
            // adds to selectColumns while iterating.
            var tableColumns = this.selectColumns.Where(sc => (!(sc is AggregatedColumn)) && (!(sc is SqlAggregatedColumn)) && (!sc.IsCalculated)).ToList();
            List<SelectColumn> udSelectedColumns = new List<SelectColumn>();
            foreach (var tableColumn in tableColumns)
            {
                // Columns on views or other non-table entities are skipped.
                Table table = tableColumn.Table as Table;
                if (table != null)
                {
                    // A column the data source does not know is only logged, and the query goes on
                    // with that column left as it is.
                    EpicorColumn epicorColumn = epicorServiceLayerDataSource.FindColumn(table.Name, tableColumn.ColumnName, false);
                    if (epicorColumn == null)
                    {
                        var logger = IocContainer.Instance.Get<ILogger<EpicorSelectQuery>>();
                        logger.LogWarning($"EpicorSelectQuery.AddUserDefinedFieldTables: Column '{tableColumn.ColumnName}' not found in table '{table.Name}'.");
                    }
                    else if (epicorColumn.IsUserDefined)
                    {
                        // The clone keeps the base table's other settings but gets the companion
                        // name and alias and is marked as not the main table.
                        Table udTable = tableColumn.Table.Clone() as Table;
                        udTable.Alias = baq.TableAliasWithUD(udTable.Alias);
                        udTable.MainTableInQuery = false;
                        udTable.Name = baq.TableNameWithUD(tableColumn.Table.Name);
                        udTables.Add(udTable);

                        new Column(udTable, tableColumn.ColumnName);
                        udSelectedColumns.Add(tableColumn);
                    }
                }
            }

            // Second pass over the same snapshot, moving each user-defined column onto its
            // companion table.
            foreach (var sc in tableColumns)
            {
                Table table = sc.Table as Table;
                if (table != null)
                {
                    EpicorColumn epicorColumn = epicorServiceLayerDataSource.FindColumn(table.Name, sc.ColumnName, false);
                    // A column the first loop logged as not found is looked up again and skipped.
                    if (epicorColumn != null && epicorColumn.IsUserDefined)
                    {
                        // Returns the companion registered in the first pass and makes sure an
                        // inner join to it exists.
                        Entity udTable = AddUDTableIfRequired(sc.Table);

                        // The original column is replaced rather than altered: a new
                        // SqlSelectColumn on the companion table carries the same data-source
                        // type, variant type and alias, so the output column keeps its caption
                        // while reading from the companion table.
                        this.selectColumns.Remove(sc);

                        SqlSelectColumn sqlSelectColumn = new SqlSelectColumn(new Column(udTable, sc.ColumnName)
                        {
                            DataSourceDataType = sc.DataColumn.DataSourceDataType,
                            VariantType = sc.DataColumn.VariantType
                        }, sc.ColumnName);
                        sqlSelectColumn.Alias = sc.Alias;
                        this.selectColumns.Add(sqlSelectColumn);
                    }
                }
            }

            // A user-defined field that is only filtered on needs the companion table and its
            // join too, because the WHERE redirection points its rows at that table.
            foreach (Table table in joins.Select(j => j.To).Prepend(this.FromTable).OfType<Table>().ToList())
            {
                // For each table among FromTable and the join targets, gathers the names of its
                // columns used anywhere in the WHERE clauses; OfType drops views and a null
                // FromTable, and the list is snapshotted because AddUDTableIfRequired appends to
                // joins.
                HashSet<string> whereColumnNames = new HashSet<string>();
                foreach (var whereClause in whereClauses)
                {
                    ColumnsInWhereClausesForEntityRecursive(whereClause, table, whereColumnNames);
                }
                // A name the data source cannot find counts as not user-defined, because the
                // null-conditional yields null, which does not equal true.
                if (whereColumnNames.Any(c => epicorServiceLayerDataSource.FindColumn(table.Name, c, false)?.IsUserDefined == true))
                {
                    AddUDTableIfRequired(table);
                }
            }
        }

        /// <summary>
        /// Returns the companion table for a base table, creating and registering it when no entry
        /// in udTables has the companion name. It adds an inner join from the base table's SysRowID
        /// to the companion's ForeignSysRowID unless a join to that companion entity exists, so
        /// repeated calls for one table add one join at most.
        /// </summary>
        private Entity AddUDTableIfRequired(Entity table)
        {
            // The companion table is registered here when no selected column registered it.
            var udTable = udTables.FirstOrDefault(t => t.Name == baq.TableNameWithUD(table.Name));
            if (udTable == null)
            {
                udTable = table.Clone() as Table;
                udTable.Alias = baq.TableAliasWithUD(table.Alias);
                udTable.MainTableInQuery = false;
                udTable.Name = baq.TableNameWithUD(table.Name);
                udTables.Add(udTable);
            }
            if (!joins.Any(j => j.To == udTable))
            {
                var udJoin = new SqlJoin()
                {
                    JoinType = JoinType.Inner,
                    To = udTable,
                    On =
                    {
                            new SqlOnColumns()
                            {
                                // Both join columns are given the Guid data-source type.
                                Left = new Column(table, "SysRowID"){DataSourceDataType=typeof(Guid)},
                                Right = new Column(udTable, "ForeignSysRowID"){DataSourceDataType = typeof(Guid)}
                            }
                    }
                };
                joins.Add(udJoin);
            }
            return udTable;
        }

        /// <summary>
        /// Adds a table directly, or turns a view into a nested sub-query built from the view's SQL
        /// for the data source's dialect; any other entity type throws.
        /// </summary>
        private void AddEntityToBAQ(Entity entity, EpicorBAQ baq)
        {
            Table table = entity as Table;
            if (table != null)
            {
                // The literal DB marks a database table, while a view below is added with SQ and
                // the nested sub-query ID in place of the table name.
                baq.AddTable(subQueryGuid, entity.Alias, table.Schema, table.Name, "DB");
                this.tables.Add(entity);
            }
            else
            {
                View view = entity as View;
                if (view != null)
                {
                    // The view's SQL for this dialect; its AsOfDate placeholder is filled in
                    // before parsing.
                    string query = view.Expressions[this.epicorServiceLayerDataSource.SqlDialect];

                    // We have to identify any columns from the parent table. These columns must then be selected in the sub-query if they are also selected in the outer query selection below
                    HashSet<string> mainColumnList = new HashSet<string>(this.selectColumns.Where(sc => sc.Table == view && !sc.IsCalculated).Select(sc => sc.ColumnName));

                    // The columns the outer query needs from the view are gathered into
                    // mainColumnList for the nested sub-query to expose: selected non-calculated
                    // columns, columns tested in WHERE clauses and join columns.
                    foreach (var whereClause in whereClauses)
                    {
                        ColumnsInWhereClausesForEntityRecursive(whereClause, view, mainColumnList);
                    }

                    // When the view is the join target, its side is the Right column of each
                    // column pair plus value tests whose column's table has the view's name; in
                    // other joins only Left columns that belong to the view are taken.
                    foreach (var join in this.joins)
                    {
                        if (join.To == view)
                        {
                            mainColumnList.UnionWith(join.On.OfType<OnColumns>().Select(c => c.Right.ColumnName));
                            mainColumnList.UnionWith(join.On.OfType<OnValue>().Where(c => c.Column.Table.Name == view.Name).Select(c => c.Column.ColumnName));
                        }
                        else
                        {
                            mainColumnList.UnionWith(join.On.OfType<OnColumns>().Where(c => c.Left.Table == view).Select(c => c.Left.ColumnName));
                        }
                    }

                    // Create a sub query and pass to the BAQ creator so that a domain specific equivalent sub-query can be added
                    EpicorSubQueryBuilder subQueryBuilder = new EpicorSubQueryBuilder(epicorServiceLayerDataSource){ColumnDatatypeLookupEntity = view, SubQueryName = entity.Alias, Baq = baq, SelectStarColumnList = mainColumnList.ToList()};
                    // Parameters are substituted before parsing, so a missing AsOfDate throws
                    // before the view's table entry is added to the BAQ.
                    query = InsertParametersInExpression(query);
                    subQueryBuilder.Parse(query);
                    subQueryBuilder.ProcessRootSubQuery();
                    // The view appears in the outer sub-query under its alias and refers to the
                    // nested sub-query by its ID.
                    baq.AddTable(subQueryGuid, entity.Alias, "", subQueryBuilder.SubQueryGuid.ToString(), "SQ");
                }
                else
                {
                    throw new FeatureNotSupportedInDataSourceException(String.Format("Epicor API: Unsupported entity type {0}", entity), epicorServiceLayerDataSource.Name);
                }
            }
        }

        /// <summary>
        /// Replaces every AsOfDate placeholder with the AsOfDate value formatted as
        /// month/day/four-digit year in single quotes; text without the placeholder is returned
        /// unchanged.
        /// </summary>
        private string InsertParametersInExpression(string expression)
        {
            string parsedExpression = expression;
            if (expression.Contains("{{AsOfDate}}"))
            {
                // The null-conditional treats a missing AsOfDate parameter like one without a
                // value; both lead to the exception below.
                Object asOfDate = this.parameterCollection.AsOfDateParameter?.ParameterValue;

                if (asOfDate != null)
                {
                    parsedExpression = expression.Replace("{{AsOfDate}}", String.Format("'{0:MM/dd/yyyy}'", ((Variant) asOfDate).GetValueAsDateTime()));
                }
                else
                {
                    throw new FeatureNotSupportedInDataSourceException("Epicor API: Expression expecting AsOfDate, but no AsOfDate defined.", epicorServiceLayerDataSource.Name);
                }
            }
            return parsedExpression;
        }

        /// <summary>
        /// Adds to result the names of columns that belong to entity, compared by reference,
        /// anywhere in a clause tree. Any clause type not listed throws, so an unlisted WHERE
        /// clause type aborts the query build.
        /// </summary>
        private void ColumnsInWhereClausesForEntityRecursive(IWhereClause whereClause, Entity entity, HashSet<string> result)
        {
            List<Column> columns = new List<Column>();
            switch (whereClause)
            {
                case SqlBetweenColumns betweenColumns:
                    columns.Add(betweenColumns.Column);
                    columns.Add(betweenColumns.StartColumn);
                    columns.Add(betweenColumns.EndColumn);
                    break;
                case SqlBetweenMembers betweenMembers:
                    columns.Add(betweenMembers.CodeColumn);
                    break;
                case SqlIsBlank isBlank:
                    columns.Add(isBlank.Column);
                    break;
                // Conjunctions and NOT contribute no columns themselves; their children are walked
                // recursively into the same set.
                case SqlConjunction conjunction:
                    foreach (var clause in conjunction.Clauses)
                    {
                        ColumnsInWhereClausesForEntityRecursive(clause, entity, result);
                    }
                    break;
                case SqlNot not:
                    ColumnsInWhereClausesForEntityRecursive(not.Clause, entity, result);
                    break;
                case SqlNotBlank notBlank:
                    columns.Add(notBlank.Column);
                    break;
                case SqlNull isNull:
                    columns.Add(isNull.Column);
                    break;
                case SqlOnColumns onColumns:
                    columns.Add(onColumns.Left);
                    columns.Add(onColumns.Right);
                    break;
                case SqlOnValue onValue:
                    columns.Add(onValue.Column);
                    break;
                case SqlOnMultipleValues onMultipleValues:
                    columns.Add(onMultipleValues.Column);
                    break;
                case SqlOnWildcardValue onWildcardValue:
                    columns.Add(onWildcardValue.CodeColumn);
                    break;
                default:
                    throw new FeatureNotSupportedInDataSourceException("Epicor API: Unsupported where clause type " + whereClause.GetType().FullName, epicorServiceLayerDataSource.Name);
            }
            // Columns of other entities are ignored, and the HashSet keeps each name once.
            result.UnionWith(columns.Where(c => c.Table == entity).Select(c => c.ColumnName));
        }

        /// <summary>
        /// Adds the join target and a BAQ relation for it, then converts the criteria. Those that
        /// fit the relation become relation fields; the rest are converted into condition rows with
        /// criteria type 2 and handed back through baqExtendedJoinClauses.
        /// </summary>
        private void JoinToAPI(EpicorBAQ baq, List<IceTablesetsQueryWhereItemDesignerRow> baqExtendedJoinClauses, UniqueList<string> joinGroupByColumns, Join join)
        {
            // Determine if/what boilerplate sub-query for view is required in this table i.e. if it's not already in the query do so
            AddEntityToBAQ(join.To, baq);

            // Determine the parent table alias
            string parentTableAlias = baq.TableList.Last().TableID;

            // Extract the relationship details
            OnColumns onColumns = join.On.FirstOrDefault(cr => cr is OnColumns) as OnColumns;
            // The other side of the relation is the table of the first column pair's Left column,
            // or else the tested column of the first between-columns criterion; a join with
            // neither throws.
            string jraTable;
            if (onColumns != null)
            {
                jraTable = onColumns.Left.Table.Alias;
            }
            else // Extract the relationship from the between columns
            {
                SqlBetweenColumns betweenColumns = join.On.FirstOrDefault(cr => cr is SqlBetweenColumns) as SqlBetweenColumns;
                if (betweenColumns != null)
                {
                    jraTable = betweenColumns.Column.Table.Alias;
                }
                else
                {
                    throw new FeatureNotSupportedInDataSourceException(String.Format("At least one join criteria must be between the two tables to identify the 'from' table: {0}", join), epicorServiceLayerDataSource.Name);
                }
            }
            // The alias is passed through GetUniqueTableID for this sub-query, and the result is
            // what JoinCriteriaToAPI compares column table aliases against.
            string uniqueJraTableAlias = baq.GetUniqueTableID(subQueryGuid.ToString(), jraTable);

            // Inner is the default for any join type not listed below, and a full join is sent as
            // LeftOuter.
            string joinType = "Inner";
            switch (join.JoinType)
            {
                case JoinType.Left:
                    joinType = "LeftOuter";
                    break;
                case JoinType.Right:
                    joinType = "RightOuter";
                    break;
                case JoinType.Full:
                    joinType = "LeftOuter";
                    break;
            }

            //Establish the relationship
            Guid relationGuid = baq.AddRelation(subQueryGuid, uniqueJraTableAlias, parentTableAlias, joinType).RelationID.GetValueOrDefault();

            //Add join criteria now that the relation is established
            List<IWhereClause> conditionalTranslationClauseList = new List<IWhereClause>();
            // Receives the rows built from deferred criteria so they can be handed back as one
            // block.
            List<IceTablesetsQueryWhereItemDesignerRow> relationshipBaqCriteriaList = new List<IceTablesetsQueryWhereItemDesignerRow>();
            // The first criterion gets no connector and later ones get And; the test compares each
            // criterion by reference with the first element.
            foreach (IWhereClause criteria in join.On)
            {
                string andOr = String.Empty;
                if (criteria != join.On.First())
                {
                    andOr = "And";
                }
                JoinCriteriaToAPI(relationGuid, uniqueJraTableAlias, conditionalTranslationClauseList, joinGroupByColumns, criteria, andOr);
            }
            //Handle the more complex joins via the expression processing route with a nested query structure replacing the ERP table
            MultiDimensionalConditionalClauseListToAPI(conditionalTranslationClauseList, relationshipBaqCriteriaList, 2);

            // These rows become part of ToQuery's joinClauseExtensions and end up after the WHERE
            // rows.
            baqExtendedJoinClauses.AddRange(relationshipBaqCriteriaList);
        }

        /// <summary>
        /// Converts one join criterion. Column pairs whose Left side is on the table named by
        /// parentTableAlias become relation fields, other pairs are swapped and deferred into
        /// extendedJoinClauses, value tests become relation fields with the value as an expression,
        /// and between-columns become two relation fields in parentheses; anything else throws.
        /// </summary>
        private void JoinCriteriaToAPI(Guid relationGuid, string parentTableAlias,
            List<IWhereClause> extendedJoinClauses, UniqueList<string> extraGroupByColumns,
            IWhereClause criteria, string andOr)
        {
            switch (criteria)
            {
                case OnColumns onColumns:
                {
                    // Only equality is accepted for column pairs that become relation fields; any
                    // other operator throws.
                    if (onColumns.Left.Table.Alias == parentTableAlias)
                    {
                        string op = "=";
                        if (onColumns.Operator == WhereOperator.Equal)
                        {
                            op = "=";
                        }
                        else
                        {
                            throw new FeatureNotSupportedInDataSourceException($"Epicor API: Unsupported join operator {onColumns.Operator} in criteria {criteria}", epicorServiceLayerDataSource.Name);
                        }

                        IceTablesetsQueryRelationFieldDesignerRow relationRow = baq.AddRelationField(subQueryGuid, relationGuid, onColumns.Left.ColumnName, epicorServiceLayerDataSource.EpicorType(onColumns.Left), onColumns.Right.ColumnName, epicorServiceLayerDataSource.EpicorType(onColumns.Right), andOr, op, "", "");
                        // A calculated Left column on a table turns the relation's parent field
                        // into the column's rendered expression, and the columns it depends on are
                        // added to the group-by set as Alias.Column; the Right side does the same
                        // for the child field.
                        if (onColumns.Left is CalculatedColumn leftColumn && leftColumn.Table is Table)
                        {
                            relationRow.ParentFieldIsExpr = true;
                            relationRow.ParentFieldName = leftColumn.ToQuery(epicorServiceLayerDataSource, parameterCollection);
                            var dependentColumns = leftColumn.DependsOnColumns(epicorServiceLayerDataSource);
                            extraGroupByColumns.AddRange(dependentColumns.Select(c => c.Table.Alias + "." + c.ColumnName));
                        }
                        if (onColumns.Right is CalculatedColumn rightColumn && rightColumn.Table is Table)
                        {
                            relationRow.ChildFieldIsExpr = true;
                            relationRow.ChildFieldName = rightColumn.ToQuery(epicorServiceLayerDataSource, parameterCollection);
                            var dependentColumns = rightColumn.DependsOnColumns(epicorServiceLayerDataSource);
                            extraGroupByColumns.AddRange(dependentColumns.Select(c => c.Table.Alias + "." + c.ColumnName));
                        }
                    }
                    else
                    {
                        // Swap the order to provide the sequence dependency
                        SqlOnColumns swappedOnColumns = new SqlOnColumns()
                        {
                            Right = onColumns.Left,
                            Left = onColumns.Right,
                            Operator = onColumns.Operator
                        };
                        // The swapped pair is translated later by
                        // MultiDimensionalConditionalClauseListToAPI as a field-to-field row.
                        extendedJoinClauses.Add(swappedOnColumns);
                    }
                }
                    break;
                case OnValue onValue:
                {
                    string jraColumnDataType = epicorServiceLayerDataSource.EpicorType(onValue.Column);
                    // The value has its single quotes doubled and is wrapped in quotes; for an int
                    // column every quote is stripped again. The text it's becomes 'it''s', while
                    // the int value 42 becomes '42' and then 42.
                    string jraCodeValue = "'" + GetFilterValueFromVariant(onValue.ColumnValue, jraColumnDataType).Replace("'", "''") + "'";
                    if (jraColumnDataType == "int")
                    {
                        jraCodeValue = jraCodeValue.Replace("'", "");
                    }

                    // When the tested column is on the table named by parentTableAlias, it is the
                    // parent field and the value is a child-side expression; otherwise the roles
                    // swap and the value is the parent expression.
                    if (onValue.Column.Table.Alias == parentTableAlias)
                    {
                        IceTablesetsQueryRelationFieldDesignerRow relationRow = baq.AddRelationField(subQueryGuid, relationGuid, onValue.Column.ColumnName, jraColumnDataType, jraCodeValue, jraColumnDataType, andOr, WhereOperatorToEpicorCompOp(onValue.Operator), "", "");
                        relationRow.ChildFieldIsExpr = true;
                    }
                    else
                    {
                        IceTablesetsQueryRelationFieldDesignerRow relationRow = baq.AddRelationField(subQueryGuid, relationGuid, jraCodeValue, jraColumnDataType, onValue.Column.ColumnName, jraColumnDataType, andOr, WhereOperatorToEpicorCompOp(onValue.Operator), "", "");
                        relationRow.ParentFieldIsExpr = true;
                    }
                }
                    break;
                case BetweenColumns betweenColumns:
                {
                    // Both relation fields use the tested column's type: the first opens a
                    // parenthesis with >= start column under the caller's connector, the second
                    // closes it with And <= end column, giving (col >= start And col <= end).
                    string jraCodeColumnDataType = epicorServiceLayerDataSource.EpicorType(betweenColumns.Column);
                            
                    // Start
                    baq.AddRelationField(subQueryGuid, relationGuid, betweenColumns.Column.ColumnName, jraCodeColumnDataType, betweenColumns.StartColumn.ColumnName, jraCodeColumnDataType, andOr, ">=", "(", "");

                    // End
                    baq.AddRelationField(subQueryGuid, relationGuid, betweenColumns.Column.ColumnName, jraCodeColumnDataType, betweenColumns.EndColumn.ColumnName, jraCodeColumnDataType, "And", "<=", "", ")");
                }
                    break;
                default:
                    throw new FeatureNotSupportedInDataSourceException($"Epicor API: Unsupported join criteria : {criteria}", epicorServiceLayerDataSource.Name);
            }
        }

        /// <summary>
        /// Adds every select column to the main sub-query: aggregated ones as SUM calculated
        /// fields, calculated ones as expression fields and the rest as table fields, each with
        /// Caption and Format attributes. If any aggregated or calculated column is added, one
        /// calculated table is added at the end.
        /// </summary>
        private void SelectColumnListToAPI(EpicorBAQ baq)
        {
            // A deferred query over selectColumns; it gives the same result each time it is
            // enumerated because this method does not change selectColumns.
            var aggregated = this.selectColumns.Where(sc => (sc is AggregatedColumn) || (sc is SqlAggregatedColumn));

            bool usesExpr = false;
            if (aggregated.Any())
            {
                // This is a bit consrtained because Epicor does not support clean group by queries that divorce criteria and totaling
                usesExpr = true;
                // All aggregated columns must share the table alias of the first one; otherwise
                // the query is refused.
                string tableAlias = aggregated.ElementAt(0).Table.Alias;
                if (!aggregated.All(c => c.Table.Alias == tableAlias))
                {
                    throw new FeatureNotSupportedInDataSourceException("Epicor API: Aggregated columns from multiple fact tables.", epicorServiceLayerDataSource.Name);
                }
                foreach (var column in aggregated)
                {
                    // For table alias T1 and column Amount the expression is sum(T1.Amount) and
                    // the field is named SUMAmount; a calculated column sums its rendered
                    // expression instead. Every aggregate is typed Decimal.
                    string expression = "sum(" + column.Table.Alias + "." + column.ColumnName + ")";
                    if (column.IsCalculated)
                    {
                        expression = "sum(" + ((CalculatedColumn)column.DataColumn).ToQuery(epicorServiceLayerDataSource, parameterCollection) + ")";
                    }
                    baq.AddCalculatedColumn(this.subQueryGuid, "SUM" + column.ColumnName, column.Alias, expression, column.Alias, "Decimal", false);
                    baq.AddColumnAttribute(this.subQueryGuid, column.Table.Alias, column.ColumnName, "Caption", column.Alias);
                    baq.AddColumnAttribute(this.subQueryGuid, column.Table.Alias, column.ColumnName, "Format", ">>>>9");
                    baq.AddColumnAttribute(subQueryGuid, column.Table.Alias, column.ColumnName, "Like", String.Format("{0}.{1}", column.Table.Name, column.ColumnName));
                }
            }
            // Everything not aggregated, including calculated columns; Except also drops repeated
            // entries, so a column listed twice is added once.
            var plain = this.selectColumns.Except(aggregated);
            if (plain.Any())
            {
                foreach (SelectColumn column in plain)
                {
                    if (column.IsCalculated)
                    {
                        usesExpr = true;
                        string expression = ((CalculatedColumn) column.DataColumn).ToQuery(epicorServiceLayerDataSource, parameterCollection);
                        // Square brackets are removed from the rendered expression.
                        expression = expression.Replace("[", "").Replace("]", "");
                        // The flag passed as isConst is false only when the expression is one
                        // quoted literal with exactly two quotes, one at each end: 'ABC' gives
                        // false, while 'it''s' with four quotes or T1.Qty * 2 give true.
                        bool isConst = !(expression.Length >= 2 
                                         && expression.First() == '\''
                                         && expression.Last() == '\''
                                         && expression.Count(c => c == '\'') == 2);

                        baq.AddCalculatedColumn(subQueryGuid,
                            column.ColumnName, column.Alias,
                            expression, column.Alias,
                            epicorServiceLayerDataSource.EpicorType(column.DataTypeName), isConst
                        );
                    }
                    else
                    {
                        // Only a Table carries a schema; other entities are added with an empty
                        // schema.
                        string schema = String.Empty;
                        Table tableAsTable = column.Table as Table;
                        if (tableAsTable != null)
                        {
                            schema = tableAsTable.Schema;
                        }
                        baq.AddColumn(this.subQueryGuid, column.Table.Alias,
                            schema, column.Table.Name, column.ColumnName,
                            column.ColumnName, column.Alias, column.Alias, epicorServiceLayerDataSource.EpicorType(column.DataColumn), true
                        );

                    }
                    baq.AddColumnAttribute(subQueryGuid, column.Table.Alias, column.ColumnName, "Caption", column.Alias);

                    string format = String.Empty;
                    // The Format attribute is chosen from the lowercased type name: Int32 and
                    // Int64 share one format, Byte[] and Guid get an empty format, and any other
                    // type throws after the column has already been added.
                    string type = column.DataTypeName.ToLower();
                    switch (type)
                    {
                        case "string":
                            format = "x(30)";
                            break;
                        case "int32":
                        case "int64":
                            format = "9999";
                            break;
                        case "datetime":
                            format = "{date}";
                            break;
                        case "decimal":
                            format = "->>>,>>>,>>>,>>9.999";
                            break;
                        case "boolean":
                            format = "yes/no";
                            break;
                        case "byte[]":
                            break;
                        case "guid":
                            break;
                        default:
                            throw new FeatureNotSupportedInDataSourceException("Epicor API: Formatting, unsupported type: " + column.DataTypeName, epicorServiceLayerDataSource.Name);
                    }
                    baq.AddColumnAttribute(subQueryGuid, column.Table.Alias, column.ColumnName, "Format", format);
                }
            }
            // Added once, however many aggregated or calculated columns set the flag.
            if (usesExpr)
            {
                baq.AddCalculatedTable(subQueryGuid);
            }
        }

        /// <summary>
        /// Translates each clause into rows appended to baqConditionClauseList and wraps that
        /// clause's rows in one pair of parentheses: the returned row gets LeftP and the row now
        /// last in the list gets RightP. From the second row-producing clause on, the returned
        /// row's connector becomes And, so a clause A followed by an AND of B and C gives (A) And
        /// (B And C). A clause yielding no row, such as a value list with no values, adds no
        /// parentheses and does not count as the first.
        /// </summary>
        public virtual void MultiDimensionalConditionalClauseListToAPI(List<IWhereClause> whereClauses, List<IceTablesetsQueryWhereItemDesignerRow> baqConditionClauseList, int criteriaType = 0)
        {
            bool first = true;
            foreach (var clause in whereClauses)
            {
                IceTablesetsQueryWhereItemDesignerRow row = SingleDimConditionalClauseToAPI(clause, baqConditionClauseList, criteriaType);
                if (row != null)
                {
                    row.LeftP = "(";
                    baqConditionClauseList.Last().RightP = ")";
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        row.AndOr = "And";
                    }
                }
            }
        }

        /// <summary>
        /// Translates one top-level clause and returns its first row. An OR of two or more clauses
        /// takes the text-expression route, except a pair of exactly one NOT and one IS NULL whose
        /// null test is not on a calculated column; that pair, an OR with one clause and every
        /// other clause go through ConditionClauseToAPI.
        /// </summary>
        public virtual IceTablesetsQueryWhereItemDesignerRow SingleDimConditionalClauseToAPI(IWhereClause clause, List<IceTablesetsQueryWhereItemDesignerRow> baqConditionClauseList, int criteriaType = 0)
        {
            IceTablesetsQueryWhereItemDesignerRow row = null;

            SqlOr sqlOr = clause as SqlOr;
            if (sqlOr != null)
            {
                var orClauses = sqlOr.Clauses;
                if (orClauses.Count > 1)
                {
                    // Test for the "is null" or "Not" pairing only in the second - pairs with a not is null
                    var notClauses = orClauses.OfType<SqlNot>();
                    var nullClauses = orClauses.OfType<SqlIsNull>();
                    var isNullOrNotPairing = orClauses.Count == 2 && notClauses.Count() == 1 && nullClauses.Count() == 1;
                    var useExpression = !isNullOrNotPairing;
                    if (!useExpression)
                    {
                        // Test for the is null on a calucated column
                        useExpression = nullClauses.Any(c => c.Column is CalculatedColumn);
                    }

                    if (useExpression)
                    {
                        row = NestedConditionClauseToAPIExpression(sqlOr, baqConditionClauseList, criteriaType);
                    }
                }
            }

            if (row == null)
            {
                row = ConditionClauseToAPI(clause, baqConditionClauseList, criteriaType);

                // This workaround is necessary for a number of reasons.  In summary when drilling down 
                // from a lower level on the user defined table the user defined value would otherwise be lost
                if (row != null)
                {
                    // This redirection applies only to the structured route and only to the
                    // returned row, which for a conjunction is its first row; the row's table is
                    // looked up by alias among the recorded tables plus FromTable.
                    var table = tables.Concat(new[] { this.FromTable }).FirstOrDefault(t => t.Alias == row.TableID);
                    if (table != null)
                    {
                        var column = epicorServiceLayerDataSource.FindColumn(table.Name, row.FieldName, false);
                        // When the row's field is user-defined on that table, its TableID becomes
                        // the companion alias and the companion table and join are ensured. First
                        // needs a recorded table with the old alias and throws otherwise, and
                        // ToTableID is redirected the same way whenever it is set, without its own
                        // field being checked.
                        if (column != null && column.IsUserDefined)
                        {
                            // From ... always hack if from table is a user defined one
                            string erpTable = row.TableID;
                            row.TableID = baq.TableAliasWithUD(row.TableID);
                            AddUDTableIfRequired(tables.OfType<Table>().First(t => t.Alias == erpTable));

                            // To... only hack if required i.e. if the to table is a user defined one
                            if (row.ToTableID != null)
                            {
                                erpTable = row.ToTableID;
                                row.ToTableID = baq.TableAliasWithUD(row.ToTableID);
                                AddUDTableIfRequired(tables.OfType<Table>().First(t => t.Alias == erpTable));
                            }
                        }
                    }
                }
            }

            return row;
        }

        /// <summary>
        /// Dispatches one clause to the converter for its type; the converters append rows to
        /// baqConditionClauseList and return the first row they added, or null as for a value list
        /// with no values. Unlisted clause types throw.
        /// </summary>
        public virtual IceTablesetsQueryWhereItemDesignerRow ConditionClauseToAPI(IWhereClause whereClause, List<IceTablesetsQueryWhereItemDesignerRow> baqConditionClauseList, int criteriaType)
        {
            IceTablesetsQueryWhereItemDesignerRow result;
            switch (whereClause)
            {
                case SqlConjunction sqlConjunction:
                {
                    result = ConjunctionToAPI(sqlConjunction, baqConditionClauseList, criteriaType);
                }
                    break;
                case SqlNot sqlNot:
                {
                    // The negated clause is built into its own empty list and then appended, which
                    // keeps its rows apart from rows already in the main list.
                    List<IceTablesetsQueryWhereItemDesignerRow> notToApiResult = new List<IceTablesetsQueryWhereItemDesignerRow>();
                    ConditionClauseToAPI(sqlNot.Clause, notToApiResult, criteriaType);
                    baqConditionClauseList.AddRange(notToApiResult);

                    // A single row is negated by toggling its Neg flag, with null treated as
                    // false.
                    if (notToApiResult.Count == 1)
                    {
                        var notToApiResultQueryRow = notToApiResult.First();

                        notToApiResultQueryRow.Neg = !(notToApiResultQueryRow.Neg ?? false);
                        // A row with a non-negative Seq is renumbered to one above the highest Seq
                        // in the main list, which now includes the row itself: for main-list Seqs
                        // 1 and 2 and an appended row with Seq 1, the row gets 3. A null Seq fails
                        // the test and is kept.
                        if (notToApiResultQueryRow.Seq >= 0)
                        {
                            notToApiResultQueryRow.Seq = this.ComputeWhereClauseSeq(baqConditionClauseList);
                        }
                    }
                    else if (notToApiResult.Count > 1)
                    {
                        // Several rows are negated by De Morgan's rule: each row's Neg is toggled
                        // and its And/Or connector swapped, so NOT (A And B) becomes not A Or not
                        // B. Rows are renumbered one at a time, each above the one before.
                        foreach (var baq in notToApiResult)
                        {
                            baq.Neg = !(baq.Neg ?? false);
                            switch (baq.AndOr)
                            {
                                case "Or":
                                    baq.AndOr = "And";
                                    break;
                                case "And":
                                    baq.AndOr = "Or";
                                    break;
                            }
                            if (baq.Seq >= 0)
                            {
                                baq.Seq = this.ComputeWhereClauseSeq(baqConditionClauseList);
                            }
                        }
                    }
                    // Null when the negated clause produced no rows.
                    result = notToApiResult.FirstOrDefault();
                }
                    break;
                case SqlOnColumns onColumns:
                {
                    result = OnColumnsToAPI(onColumns, baqConditionClauseList, criteriaType);
                }
                    break;
                case SqlOnMultipleValues onMultipleValues:
                {
                    result = OnMultipleValuesToAPI(onMultipleValues, baqConditionClauseList, criteriaType);
                }
                    break;
                case SqlOnValue onValue:
                {
                    result = OnValueToAPI(onValue, baqConditionClauseList, criteriaType);
                }
                    break;
                case SqlBetweenMembers betweenMembers:
                {
                    result = MemberBetweenValuesToAPI(betweenMembers, baqConditionClauseList, criteriaType);
                }
                    break;
                case SqlOnWildcardValue wildcardValues:
                {
                    result = WildCardToAPI(wildcardValues, baqConditionClauseList, criteriaType);
                }
                    break;
                case SqlIsNull isNull:
                {
                    result = IsNullToAPI(isNull, baqConditionClauseList, criteriaType);
                }
                    break;
                case SqlIsNotNull isNotNull:
                {
                    result = IsNotNullToAPI(isNotNull, baqConditionClauseList, criteriaType);
                }
                    break;
                case SqlIsBlank isBlank:
                {
                    result = IsBlankToAPI(isBlank, baqConditionClauseList, criteriaType);
                }
                    break;
                default:
                {
                    throw new FeatureNotSupportedInDataSourceException("Epicor API: Unsupported where clause structure", epicorServiceLayerDataSource.Name);
                }
            }
            return result;
        }

        /// <summary>
        /// Converts each child in order and sets the connector, Or for SqlOr and And otherwise, on
        /// the row each child returned. With two or more children every returned row gets it, the
        /// first included; a single child's row is left unchanged. Only the first row of a nested
        /// conjunction is touched, so its inner rows keep their own connectors.
        /// </summary>
        private IceTablesetsQueryWhereItemDesignerRow ConjunctionToAPI(SqlConjunction conjunction, List<IceTablesetsQueryWhereItemDesignerRow> baqConditionClauseList, int criteriaType)
        {
            IceTablesetsQueryWhereItemDesignerRow firstRow = null;
            foreach (IWhereClause clause in conjunction.Clauses)
            {
                IceTablesetsQueryWhereItemDesignerRow currentRow = ConditionClauseToAPI(clause, baqConditionClauseList, criteriaType);

                if (clause == conjunction.Clauses.First())
                {
                    firstRow = currentRow;
                }

                if (clause == conjunction.Clauses.Last())
                {
                    if (clause != conjunction.Clauses.First())
                    {
                        currentRow.AndOr = (conjunction is SqlOr) ? "Or" : "And";
                    }
                }
                else
                {
                    currentRow.AndOr = (conjunction is SqlOr) ? "Or" : "And";
                }
            }
            return firstRow;
        }

        /// <summary>
        /// Adds a field-to-field row typed from the Left column; the comparison is always =,
        /// whatever Operator the clause carries, and no connector is passed.
        /// </summary>
        private IceTablesetsQueryWhereItemDesignerRow OnColumnsToAPI(SqlOnColumns onColumns, List<IceTablesetsQueryWhereItemDesignerRow> baqConditionClauseList, int criteriaType)
        {
            string whereColumnDataType = this.epicorServiceLayerDataSource.EpicorType(onColumns.Left);
            return baq.AddWhereClauseCompareFieldToField(
                baqConditionClauseList,
                subQueryGuid,
                onColumns.Left.Table.Alias,
                onColumns.Left.ColumnName,
                onColumns.Right.Table.Alias,
                onColumns.Right.ColumnName,
                whereColumnDataType,
                "=",
                null,
                criteriaType
            );
        }

        /// <summary>
        /// Adds nothing and returns null for an empty value list. One value gives an = row; for
        /// more, the same row is switched to IN, its IsConst cleared and its RValue set to a
        /// generated token, and every value, the first included, is registered under that token
        /// with AddInStatement.
        /// </summary>
        private IceTablesetsQueryWhereItemDesignerRow OnMultipleValuesToAPI(SqlOnMultipleValues onMultipleValues, List<IceTablesetsQueryWhereItemDesignerRow> baqConditionClauseList, int criteriaType)
        {
            IceTablesetsQueryWhereItemDesignerRow filter = null;

            if (onMultipleValues.Values.Any())
            {
                // The Epicor type comes from the column, and a calculated column is addressed with
                // the table alias Calculated instead of its table's alias.
                string whereColumnDataType = this.epicorServiceLayerDataSource.EpicorType(onMultipleValues.Column);
                filter = baq.AddWhereClauseCompareFieldToValue(
                    baqConditionClauseList,
                    subQueryGuid,
                    onMultipleValues.Column is CalculatedColumn ? "Calculated" : onMultipleValues.Column.Table.Alias,
                    onMultipleValues.Column.ColumnName,
                    whereColumnDataType,
                    "=",
                    GetFilterValueFromVariant(onMultipleValues.Values.First().QueryValue, whereColumnDataType),
                    null,
                    criteriaType
                );

                if (onMultipleValues.Values.Count > 1)
                {
                    filter.CompOp = "IN";
                    filter.IsConst = null;
                    // The token is _where- followed by a nine-digit random number, the digit 5 and
                    // another nine-digit number, since Next(100000000, 999999999) returns values
                    // from 100000000 to 999999998.
                    string rValue = string.Format("_where-{0}5{1}", baq.RandomNumberGenerator.Next(100000000, 999999999), baq.RandomNumberGenerator.Next(100000000, 999999999));
                    filter.RValue = rValue;
                    foreach (var member in onMultipleValues.Values)
                    {
                        baq.AddInStatement(rValue, GetFilterValueFromVariant(member.QueryValue, whereColumnDataType));
                    }
                }
            }
            return filter;
        }

        /// <summary>
        /// Unlike the other converters, the type is mapped from the name of the column's
        /// DataSourceDataType, and the operator goes through WhereOperatorToEpicorCompOp, which
        /// throws for operators it does not list.
        /// </summary>
        private IceTablesetsQueryWhereItemDesignerRow OnValueToAPI(SqlOnValue onValue, List<IceTablesetsQueryWhereItemDesignerRow> baqConditionClauseList, int criteriaType)
        {
            string whereColumnDataType = this.epicorServiceLayerDataSource.EpicorType(onValue.Column.DataSourceDataType.Name);
            string codeValue = GetFilterValueFromVariant(onValue.ColumnValue, whereColumnDataType);
            return baq.AddWhereClauseCompareFieldToValue(
                baqConditionClauseList,
                subQueryGuid,
                onValue.Column is CalculatedColumn ? "Calculated" : onValue.Column.Table.Alias,
                onValue.Column.ColumnName,
                whereColumnDataType,
                WhereOperatorToEpicorCompOp(onValue.Operator),
                codeValue,
                null,
                criteriaType
            );
        }

        /// <summary>
        /// A member range becomes two rows on the code column, &gt;= From and &lt;= To joined by
        /// And, and the first row is returned; MultiDimensionalConditionalClauseListToAPI puts its
        /// parentheses around both.
        /// </summary>
        private IceTablesetsQueryWhereItemDesignerRow MemberBetweenValuesToAPI(SqlBetweenMembers memberBetweenValues, List<IceTablesetsQueryWhereItemDesignerRow> baqConditionClauseList, int criteriaType)
        {
            string whereColumnDataType = this.epicorServiceLayerDataSource.EpicorType(memberBetweenValues.CodeColumn);
            string from = GetFilterValueFromVariant(memberBetweenValues.From.CodeValue, whereColumnDataType);
            string to = GetFilterValueFromVariant(memberBetweenValues.To.CodeValue, whereColumnDataType);
            string tableAlias = memberBetweenValues.CodeColumn is CalculatedColumn ? "Calculated" : memberBetweenValues.CodeColumn.Table.Alias;
            
            IceTablesetsQueryWhereItemDesignerRow filter = baq.AddWhereClauseCompareFieldToValue(
                baqConditionClauseList,
                subQueryGuid,
                tableAlias,
                memberBetweenValues.CodeColumn.ColumnName,
                whereColumnDataType,
                ">=",
                from,
                null,
                criteriaType
            );
            baq.AddWhereClauseCompareFieldToValue(
                baqConditionClauseList,
                subQueryGuid,
                tableAlias,
                memberBetweenValues.CodeColumn.ColumnName,
                whereColumnDataType,
                "<=",
                to,
                "And",
                criteriaType
            );
            return filter;
        }

        /// <summary>
        /// Turns a Variant into filter text for an Epicor type name: datetime and date give the
        /// date part as MM/dd/yyyy, bit gives 1 for true and 0 for false, and any other type gives
        /// the Variant's string value unquoted.
        /// </summary>
        private String GetFilterValueFromVariant(Variant value, string dataType)
        {
            string codeValue = value.GetValueAsString();

            // Deal with dates
            if (dataType == "datetime" || dataType == "date")
            {
                var dateTimeValue = value.GetValueAsDateTime();
                // The time of day is dropped, so any value on a given day filters as that day.
                dateTimeValue = dateTimeValue.Date;
                codeValue = $"{dateTimeValue:MM/dd/yyyy}";
            }
            else if (dataType == "bit")
            {
                codeValue = value.GetValueAsBoolean() ? "1" : "0";
            }
            return codeValue;
        }

        /// <summary>
        /// Builds a MATCHES row from the member's text: quotes are doubled first, then * and ? are
        /// replaced by the data source's multiple- and single-character wildcards, and the result
        /// is quoted. The text it's* becomes a quoted it''s followed by the multiple-character
        /// wildcard.
        /// </summary>
        private IceTablesetsQueryWhereItemDesignerRow WildCardToAPI(SqlOnWildcardValue wildCardValue, List<IceTablesetsQueryWhereItemDesignerRow> baqConditionClauseList, int criteriaType)
        {
            string whereColumnDataType = this.epicorServiceLayerDataSource.EpicorType(wildCardValue.CodeColumn);
            var dataSourceProperties = epicorServiceLayerDataSource.DataSourceProperties;
            string wildCardConvertedValue = wildCardValue.Member.QueryValue.GetValueAsString().Replace("'", "''").Replace(@"*", dataSourceProperties.MultipleCharacterWildCard).Replace(@"?", dataSourceProperties.SingleCharacterWildCard);
            var row = baq.AddWhereClauseCompareFieldToValue(
                baqConditionClauseList,
                subQueryGuid,
                wildCardValue.CodeColumn is CalculatedColumn ? "Calculated" : wildCardValue.CodeColumn.Table.Alias,
                wildCardValue.CodeColumn.ColumnName,
                whereColumnDataType,
                "MATCHES",
                "'" + wildCardConvertedValue + "'",
                null,
                criteriaType
            );
            // IsConst is cleared on the returned row, as for IN lists and null tests.
            row.IsConst = null;
            return row;
        }

        /// <summary>
        /// IS NULL becomes an ISNULL row with an empty value and then IsConst and RValue cleared.
        /// </summary>
        private IceTablesetsQueryWhereItemDesignerRow IsNullToAPI(SqlIsNull isNullValue, List<IceTablesetsQueryWhereItemDesignerRow> baqConditionClauseList, int criteriaType)
        {
            string whereColumnDataType = this.epicorServiceLayerDataSource.EpicorType(isNullValue.Column);
            var row = baq.AddWhereClauseCompareFieldToValue(
                baqConditionClauseList,
                subQueryGuid,
                isNullValue.Column is CalculatedColumn ? "Calculated" : isNullValue.Column.Table.Alias,
                isNullValue.Column.ColumnName,
                whereColumnDataType,
                "ISNULL",
                "",
                null,
                criteriaType
            );
            row.IsConst = null;
            row.RValue = null;
            return row;
        }

        private IceTablesetsQueryWhereItemDesignerRow IsNotNullToAPI(SqlIsNotNull isNotNullValue, List<IceTablesetsQueryWhereItemDesignerRow> baqConditionClauseList, int criteriaType)
        {
            string whereColumnDataType = this.epicorServiceLayerDataSource.EpicorType(isNotNullValue.Column);
            var row = baq.AddWhereClauseCompareFieldToValue(
                baqConditionClauseList,
                subQueryGuid,
                isNotNullValue.Column is CalculatedColumn ? "Calculated" : isNotNullValue.Column.Table.Alias,
                isNotNullValue.Column.ColumnName,
                whereColumnDataType,
                "ISNULL",
                "",
                null,
                criteriaType);
            row.IsConst = null;
            row.RValue = null;
            // NOT NULL is the same ISNULL row with Neg set.
            row.Neg = true;
            return row;
        }

        /// <summary>
        /// Blank is an = comparison with the empty string.
        /// </summary>
        private IceTablesetsQueryWhereItemDesignerRow IsBlankToAPI(SqlIsBlank isBlankValue, List<IceTablesetsQueryWhereItemDesignerRow> baqConditionClauseList, int criteriaType)
        {
            string whereColumnDataType = this.epicorServiceLayerDataSource.EpicorType(isBlankValue.Column);
            return baq.AddWhereClauseCompareFieldToValue(
                baqConditionClauseList,
                subQueryGuid,
                isBlankValue.Column is CalculatedColumn ? "Calculated" : isBlankValue.Column.Table.Alias,
                isBlankValue.Column.ColumnName,
                whereColumnDataType,
                "=",
                "",
                null,
                criteriaType
            );
        }

        /// <summary>
        /// Max skips null Seq values: Seqs 1, 4 and null give 5, and an empty list or all-null Seqs
        /// give 1.
        /// </summary>
        private int ComputeWhereClauseSeq(List<IceTablesetsQueryWhereItemDesignerRow> baqConditionClauseList)
        {
            return (baqConditionClauseList.Max(baq => baq.Seq) ?? 0) + 1;
        }

        /// <summary>
        /// Maps the six comparison operators to Epicor comparison text; any other operator throws a
        /// plain Exception rather than a data-source exception.
        /// </summary>
        private static string WhereOperatorToEpicorCompOp(WhereOperator comparison)
        {
            switch (comparison)
            {
                case WhereOperator.Equal:
                    return "=";
                case WhereOperator.NotEqual:
                    return "<>";
                case WhereOperator.GreaterThan:
                    return ">";
                case WhereOperator.GreaterThanOrEqual:
                    return ">=";
                case WhereOperator.LessThan:
                    return "<";
                case WhereOperator.LessThanOrEqual:
                    return "<=";
                default:
                    throw new System.Exception("Unsupported comparison type");
            }        
        }

        /// <summary>
        /// Renders the OR group as query text and returns one row that carries it. The row compares
        /// the first table's Company column, and its RValue becomes that column followed by and
        /// (expression), so the whole group travels in the right-hand side of one condition.
        /// </summary>
        public virtual IceTablesetsQueryWhereItemDesignerRow NestedConditionClauseToAPIExpression(SqlOr whereClause, List<IceTablesetsQueryWhereItemDesignerRow> baqConditionClauseList, int criteriaType)
        {
            // Retrieve the expression
            string expression = whereClause.ToQuery(this.epicorServiceLayerDataSource, parameterCollection);

            // Inject the parameters
            foreach (var parameter in Enumerable.Reverse(parameterCollection.Parameters))
            {
                // Names are replaced as plain substrings, so when one parameter name begins
                // another, the name replaced first also rewrites the start of the longer one; the
                // collection is walked from last to first. Numeric values go in unquoted, others
                // through GetFilterValueFromVariant with quotes doubled and wrapped.
                if (parameter.VariantValue.DataType.IsNumericType())
                {
                    //Non quoted for nums
                    expression = expression.Replace(parameter.ParameterName, parameter.VariantValue.GetValueAsString());
                }
                else
                {
                    string parameterDataTypeName = this.epicorServiceLayerDataSource.EpicorType(parameter.DataType.Name);
                    string parameterValueAsString = GetFilterValueFromVariant(parameter.VariantValue, parameterDataTypeName);
                    expression = expression.Replace(parameter.ParameterName, "'" + parameterValueAsString.Replace("'", "''") + "'");
                }
            }

            // Convert string representation into structured BAQ api components
            expression = expression.Replace("[", "").Replace("]", "");
            // Square brackets are stripped and then the first and last characters dropped, so (a =
            // 1 OR b = 2) becomes a = 1 OR b = 2; text shorter than two characters makes Substring
            // throw.
            expression = expression.Substring(1, expression.Length - 2);

            FilterDetails companyFilter = FindFactTableCompanyColumn();
            // Operator = and no connector; the caller sets parentheses and connectors as for any
            // other row.
            var row = baq.AddWhereClause(baqConditionClauseList, this.subQueryGuid, companyFilter.TableID, companyFilter.FieldName, companyFilter.DataType, "=", null, criteriaType);
            row.RValue = companyFilter.TableID + "." + companyFilter.FieldName + " and (" + expression + ")";
            return row;
        }

        /// <summary>
        /// Describes the Company column of the first table in the BAQ's table list that belongs to
        /// the main sub-query; if none exists, reading TableID throws. Value is left empty and
        /// NestedConditionClauseToAPIExpression does not read it.
        /// </summary>
        private FilterDetails FindFactTableCompanyColumn()
        {
            var table = baq.TableList.FirstOrDefault(t => t.SubQueryID == this.subQueryGuid);
            return new FilterDetails()
            {
                TableID = table.TableID,
                FieldName = "Company",
                DataType = "nvarchar",
                Value = ""
            };
        }

        /// <summary>
        /// Holder for the table alias, field name and type used to build the company row.
        /// </summary>
        internal class FilterDetails
        {
            public string TableID;
            public string FieldName;
            public string DataType;
            public string Value;
        }
    }
}
