/*
 * Turns a T-SQL SELECT view definition into designer rows on a shared BAQ object: subqueries,
 * tables, joins with their join fields, output and calculated columns, and WHERE items. Parse must
 * run first to build the ScriptDom tree, and ColumnDatatypeLookupEntity and Baq must be set before
 * ProcessRootSubQuery walks that tree. The walk creates one subquery row per SELECT, then handles
 * that SELECT's FROM tree, its select list and its WHERE condition, in that order, with each step
 * appending rows to Baq under the current SubQueryGuid. Derived tables and the operands of a UNION
 * get child builders that share Baq and the lookup entity but keep their own alias map and
 * ColumnLookup. Column data types come from the data source, mostly by matching names against the
 * lookup entity.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Columns.Api;
using QuasaRia.Core.Data.Columns.Api.Epicor;
using QuasaRia.Core.Data.Columns.Calculated;
using QuasaRia.Core.Data.Connections.DataSources.Errors;
using QuasaRia.Core.Data.Entities;
using IO.Swagger.Model;
using Microsoft.Extensions.Logging;
using Microsoft.SqlServer.TransactSql.ScriptDom;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Epicor
{

    /// <summary>
    /// Each instance holds the alias map and SubQueryGuid of one subquery level. Nested queries are
    /// handled by new instances that write into the same Baq, not by resetting this one.
    /// </summary>
    public class EpicorSubQueryBuilder
    {
        #region View, Query and SubQuery ToString Handling

        const string subQueryTypeTopLevel = "TopLevel";
        /// <summary>
        /// A derived table joined with INNER or LEFT OUTER gets the Inner or LeftOuter type, and
        /// the right operand of a set operation gets UnionAll. The root query, left operands and
        /// unjoined derived tables get Inner.
        /// </summary>
        const string subQueryTypeConstInner = "InnerSubQuery";
        const string subQueryTypeConstLeftOuter = "LeftOuterSubQuery";
        const string subQueryTypeConstUnionAll = "UnionAll";
        /// <summary>
        /// Script tree built by Parse. ProcessRootSubQuery reads only the first statement of its
        /// first batch.
        /// </summary>
        private TSqlScript root;
        private EpicorServiceLayerDataSource dataSource;

        /// <summary>
        /// Names are matched against this entity's columns to pick data types (GetFieldDataType).
        /// During star expansion they are also matched to find CalculatedColumns, whose T-SQL
        /// formula replaces the plain column. Child builders receive the same entity.
        /// </summary>
        public Entity ColumnDatatypeLookupEntity { get; set; }
        /// <summary>
        /// Collects one entry per output column this builder adds, scalar select items before star
        /// items. Plain columns are added as new Column objects copied from the source column's
        /// types, so the cached metadata is not altered.
        /// </summary>
        public List<QuasaRia.Core.Data.Columns.Column> ColumnLookup { get; }
        /// <summary>
        /// Child builders derive their names from this one: a derived table appends "ISQ", the
        /// right side of a set operation appends "SQ2", and the left side keeps the name unchanged.
        /// </summary>
        public string SubQueryName { get; set; } = "MainQuery";
        /// <summary>
        /// Guid of the subquery row this builder created. For a top-level UNION it is the left
        /// operand's subquery guid.
        /// </summary>
        public Guid SubQueryGuid { get; set; }
        public EpicorBAQ Baq { get; set; }

        /// <summary>
        /// Maps each designer TableID this builder added to the DB table name it came from, or, for
        /// a derived table, to the inner subquery's guid text. AddNormalColumn reads the entry for
        /// every table it adds columns from, and a missing key throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, string> tableAliasToDBTable;
        /// <summary>
        /// When set, it replaces the table's metadata column list for every qualified star in the
        /// select list, so columns the metadata lacks can still be emitted. It is not passed on to
        /// child builders.
        /// </summary>
        public IEnumerable<string> SelectStarColumnList { get; set; }
        /// <summary>
        /// Kept from the last Parse call even when that call throws, so a caller catching the
        /// exception can read each parse error.
        /// </summary>
        public IList<ParseError> Errors { get; private set; }

        public EpicorSubQueryBuilder(EpicorServiceLayerDataSource dataSource)
        {
            // Every nested builder reuses this same data source for metadata, type names and
            // exception text.
            Contract.RequiresNotNull(dataSource, nameof(dataSource));

            this.dataSource = dataSource;

            this.tableAliasToDBTable = new Dictionary<string, string>();
            this.ColumnLookup = new List<QuasaRia.Core.Data.Columns.Column>();
        }

        public void Parse(string expression)
        {
            // The false argument turns QUOTED_IDENTIFIER off, so text in double quotes parses as a
            // string literal rather than as an identifier.
            TSql140Parser parser = new TSql140Parser(false);
            this.root = parser.Parse(new StringReader(expression), out var errors) as TSqlScript;
            this.Errors = errors;

            if (errors.Any())
            {
                throw new FeatureNotSupportedInDataSourceException($"Epicor API: Subquery {this.SubQueryName} View Expression parsing error: {String.Join(" ", errors.Select(e => e.Message))}", this.dataSource.Name);
            }
        }

        public void ProcessRootSubQuery()
        {
            Contract.RequiresNotNull(this.ColumnDatatypeLookupEntity, nameof(this.ColumnDatatypeLookupEntity));
            Contract.RequiresNotNull(this.Baq, nameof(this.Baq));

            var entity = this.dataSource.GetEntityMetaData(this.ColumnDatatypeLookupEntity);

            // Only a SELECT as the first statement of the first batch is accepted, and anything
            // after it is not read. An empty script or a first statement that is not a SELECT ends
            // in the exception below.
            if (this.root.Batches.FirstOrDefault()?.Statements.FirstOrDefault() is SelectStatement select)
            {
                // The root query is added with the InnerSubQuery type and no brackets.
                this.ProcessAbstractTSqlQueryExpression(select.QueryExpression, subQueryTypeConstInner);
            }
            else
            {
                throw new FeatureNotSupportedInDataSourceException($"Epicor API: Expect Subquery View Expression - but none found. Possible parsing error?", this.dataSource.Name);
            }
        }

        private Guid ProcessAbstractTSqlQueryExpression(QueryExpression expression, string baqSubqueryType = subQueryTypeConstInner, string bracket = "")
        {
            Contract.RequiresNotNull(this.Baq, nameof(this.Baq));

            switch (expression)
            {
                case BinaryQueryExpression binaryQueryExpression:
                    {
                        // A set operation adds no subquery of its own. Its operands become two
                        // sibling subqueries, and this builder adopts the left one's guid.
                        EpicorSubQueryBuilder subQuery = this.BinaryQueryAPI(binaryQueryExpression);
                        this.SubQueryGuid = subQuery.SubQueryGuid;
                        break;
                    }
                case QuerySpecification querySpecification:
                    {
                        this.ProcessSimpleQueryExpression(baqSubqueryType, bracket, querySpecification);
                        break;
                    }
                default:
                    {
                        throw new FeatureNotSupportedInDataSourceException($"Epicor API: Unsupported expression type : {expression}", this.dataSource.Name);
                    }
            }

            return this.SubQueryGuid;
        }

        private IceTablesetsQuerySubQueryDesignerRow ProcessSimpleQueryExpression(string baqSubqueryType, string bracket,  QuerySpecification querySpecification)
        {
            // Only the exact strings "(" and ")" count. "(" opens a bracket on this subquery (the
            // left operand of a set operation), ")" closes it (the right operand), and any other
            // value leaves both sides empty.
            string LeftP = (bracket == "(") ? "(" : "";
            string RightP = (bracket == ")") ? ")" : "";


            // The subquery row must exist before anything else, since tables, columns and WHERE
            // items are all keyed by its guid.
            IceTablesetsQuerySubQueryDesignerRow baqSubQuery = this.Baq.AddSubquery(this.SubQueryName, baqSubqueryType);

            baqSubQuery.LeftP = LeftP;
            baqSubQuery.RightP = RightP;
            // A row without an ID leaves SubQueryGuid as Guid.Empty, and every row added below
            // carries that value.
            this.SubQueryGuid = baqSubQuery.SubQueryID.GetValueOrDefault();

            // Only the first FROM item is processed. Joins hang off it as a QualifiedJoin tree and
            // are walked recursively from here.
            TableReference fromTableRef = querySpecification.FromClause.TableReferences.First();
            // This is the TableID that unqualified names in the select list and WHERE fall back
            // to. It is the designer TableID for a single table or derived table, and the parent
            // alias of the outermost join for a join tree.
            string fromTableID = this.ProcessTableReference(fromTableRef, null); 

            bool calculatedColumnAdded = false;

            // These are matched as plain substrings of the uppercased generated formula. Including
            // the bracket keeps a column called MAXQTY from matching, because no "(" follows its
            // "MAX".
            string[] aggregateFunctionsOpen =
            {
                "SUM(",
                "MAX(",
                "MIN(",
                "AVG(",
                "COUNT(",
                "STRING_AGG(",
            };

            // Set once any explicit calculated item contains an aggregate. It decides below
            // whether this subquery's columns keep their group-by flags.
            bool aggregateFound = false;

            // Lets modify procesisng take * last, and keep track of columns dealt with explicilty so we don't duplicate if * and explicit
            HashSet<string> columnsConsidered = new HashSet<string> ();


            // OrderBy on a bool key puts false first, so scalar items come before stars, and the
            // sort is stable, so the written order is kept within each group. Explicit columns
            // therefore claim their names in columnsConsidered before a star can add them again.
            foreach (var selectElement in querySpecification.SelectElements.OrderBy(e => e.GetType() != typeof(SelectScalarExpression)))
            {
               
                switch (selectElement)
                {
                    case SelectStarExpression star:
                        // The first identifier of the qualifier is the alias, e.g. "c" in "c.*".
                        // An unqualified "*" has no qualifier and is rejected below.
                        string tableAlias = star.Qualifier?.Identifiers.First().Value;
                        
                        if(tableAlias == null)
                        {
                            throw new FeatureNotSupportedInDataSourceException($"Epicor API: Where a view uses a 'select *', the * must be prefixed with the table alias, eg 'select c.*'", this.dataSource.Name);
                        }
                        
                        // Even if its the default DB Alias, we will have added the table via the ProcessTableReference/AddTableToBAQ mthod, so should be TableList
                        tableAlias = this.Baq.GetUniqueTableID(this.SubQueryGuid.ToString(), tableAlias);
                        // The unique TableID is looked up in Baq.TableList to get the DB schema
                        // and table name whose metadata lists the star's columns.
                        var baqTable = this.Baq.TableList.FirstOrDefault(t => t.TableID == tableAlias);

                        // We always want the table - even if no columns avaialbe in metadata?
                        var table = new QuasaRia.Core.Data.Entities.Table(baqTable.DBSchemaName, baqTable.DBTableName);


                        // Can pass in list of column names as Calcualted Entity might include UD. Used to handle UD
                        IEnumerable<string> starColumnList = this.SelectStarColumnList;
                        // Without an override list, the star expands to every column the data
                        // source's metadata reports for that table.
                        if (starColumnList == null)
                        {
                            IEnumerable<Column> tableColumns = this.dataSource.GetEntityMetaData(table).Columns;

                            starColumnList = tableColumns.Select(c => c.ColumnName);
                        }


                        foreach (var columnName in starColumnList)
                        {
                            // Names already taken by explicit select items, or by an earlier star,
                            // are skipped, so "SELECT c.Name, c.*" emits Name once.
                            if(!columnsConsidered.Contains(columnName))
                            {
                                // If the lookup entity defines a calculated column of the same
                                // name, that column is emitted with the entity's T-SQL formula
                                // instead of the table column.
                                var calculatedColumn = this.ColumnDatatypeLookupEntity.Columns.FirstOrDefault(c => c.ColumnName == columnName) as CalculatedColumn;

                                if (calculatedColumn != null)
                                {
                                    // Star-expanded formulas are added with group-by off. The
                                    // aggregate check below applies only to explicit calculated
                                    // items.
                                    this.AddCalculatedColumn(columnName, columnName, calculatedColumn.Expressions[SqlDialect.TSql], false);

                                    calculatedColumnAdded = true;

                                    // The ColumnLookup entry is whatever the data source's column
                                    // search returns for the lookup entity and this name.
                                    EpicorColumn colLookup = this.dataSource.FindColumn(this.ColumnDatatypeLookupEntity.Name, columnName, true);
                                    ColumnLookup.Add(colLookup);
                                }
                                else
                                {
                                    // Star columns are attached to the qualified table, or to its
                                    // UD alias when the lookup entity marks the column as user
                                    // defined.
                                    string aliasForColumn = tableAlias;

                                    // User-defined status is read from the lookup entity's column,
                                    // not from the table metadata. Such columns are added against
                                    // the alias that Baq.TableAliasWithUD derives from the table
                                    // alias.
                                    if (this.dataSource.FindColumn(this.ColumnDatatypeLookupEntity.Name, columnName, false).IsUserDefined)
                                    {
                                        aliasForColumn = this.Baq.TableAliasWithUD(tableAlias);
                                    }

                                    // AddNormalColumn returns the source column used for typing,
                                    // which is read here only as a template.
                                    Column templateCol = this.AddNormalColumn(aliasForColumn, columnName, columnName);

                                    // Column lookup should come from source metadata (FindColumn above). We shoudl create new object to ensure we don't mutate that cache
                                    var cacheCol = new Column(templateCol.Table, columnName)
                                    {
                                        VariantType = templateCol.VariantType,
                                        DataSourceDataType = templateCol.DataSourceDataType
                                    };

                                    ColumnLookup.Add(cacheCol);
                                }

                                columnsConsidered.Add(columnName);
                            }
                        }
                        break;

                    case SelectScalarExpression selectColumn:
                        switch (selectColumn.Expression)
                        {
                            // Only plain column references are copied as columns. Other
                            // ColumnReferenceExpression kinds fall to the empty case below.
                            case ColumnReferenceExpression columnReferenceExpression when columnReferenceExpression.ColumnType == ColumnType.Regular:

                                IList<Identifier> Identifiers = columnReferenceExpression.MultiPartIdentifier.Identifiers;

                                var fromColumnTableID = fromTableID;

                                // A qualified name such as "o.OrderNum" resolves to the unique
                                // TableID for "o". An unqualified name uses the FROM table's ID.
                                if (Identifiers.Count > 1)
                                {
                                    fromColumnTableID = this.Baq.GetUniqueTableID(this.SubQueryGuid.ToString(), GetTableIDFromIdentifiers(Identifiers));
                                }
                                // The column name is always the last identifier, however many
                                // parts the name has.
                                var columnName = Identifiers.Last().Value;

                                // The output name is the AS name, else the column's own name, so
                                // "o.OrderNum AS Num" is emitted and deduplicated as Num.
                                var alias = selectColumn.ColumnName?.Value ?? columnName;

                                // If two items produce the same output name, only the first one is
                                // added.
                                if (!columnsConsidered.Contains(alias))
                                {
                                    Column templateCol = this.AddNormalColumn(fromColumnTableID, columnName, alias);

                                    var cacheCol = new Column(templateCol.Table, alias)
                                    {
                                        VariantType = templateCol.VariantType,
                                        DataSourceDataType = templateCol.DataSourceDataType
                                    };

                                    //Column lookup should come from source metadata (which adds none) (FindColumn above). We shoudl create new object to ensure we don't mutate that cache
                                    ColumnLookup.Add(cacheCol);

                                    columnsConsidered.Add(alias);
                                }

                                break;

                            // Column references of any other ColumnType add nothing to the
                            // subquery.
                            case ColumnReferenceExpression _:
                                break;

                            default:
                                {
                                    string formula;

                                    // Table alias need to be unique througout whole upload
                                    if (selectColumn.Expression is FunctionCall || selectColumn.Expression is CoalesceExpression)
                                    {
                                        // Table IDs ending in a digit are mapped back from their
                                        // stem. For example, the key "Customer1" gives "Customer"
                                        // -> "Customer1", so a formula written against "Customer"
                                        // is rewritten to the renamed table. Only one trailing
                                        // character is stripped, and a later key with the same
                                        // stem overwrites an earlier one.
                                        Dictionary<string, string> aliasMapping = new Dictionary<string, string>();

                                        foreach (string knownAlias in this.tableAliasToDBTable.Keys)
                                        {
                                            if (char.IsDigit(knownAlias.Last()))
                                            {
                                                var formulaAlias = knownAlias.Substring(0, knownAlias.Length - 1);
                                                aliasMapping[formulaAlias] = knownAlias;
                                            }
                                        }

                                        if (aliasMapping.Any())
                                        {
                                            // The rewrite edits identifier values on the parse
                                            // tree in place, before the script generator turns the
                                            // tree into text. It runs only for a top-level
                                            // function call or COALESCE.
                                            this.RecursiveUpdateFormulaTableRefs(selectColumn.Expression, aliasMapping);
                                        }
                                    }

                                    var fragment = new Sql140ScriptGenerator();

                                    // The formula text is regenerated from the possibly rewritten
                                    // tree, so its layout follows the script generator rather than
                                    // the original view text.
                                    fragment.GenerateScript(selectColumn.Expression, out formula);

                                    // A computed column without an AS name is rejected here.
                                    var columnAlias = selectColumn.ColumnName?.Value ?? throw new FeatureNotSupportedInDataSourceException("Epicor API: A calculated column in a view must be given an alias with AS", this.dataSource.Name);

                                        
                                    // Uppercasing lets "sum(" and "Sum(" match the uppercase list.
                                    var upperFormula = formula.ToUpper();

                                    var isGroupBy = true;

                                    // Word boundaries are challenging with open brackets "("
                                    if (aggregateFunctionsOpen.Any(ao => upperFormula.Contains(ao)))
                                    {
                                        // For "SUM(o.Qty) AS Total" the formula contains "SUM(",
                                        // so Total is added without group-by and the subquery is
                                        // marked as aggregating.
                                        aggregateFound = true;
                                        isGroupBy = false;
                                    }

                                    // Name and alias are both the AS name. A non-aggregate formula
                                    // goes in with group-by on, which is kept only if some other
                                    // item aggregates.
                                    this.AddCalculatedColumn(columnAlias, columnAlias, formula, isGroupBy);

                                    calculatedColumnAdded = true;

                                    // The ColumnLookup entry is searched by the AS name on the
                                    // lookup entity, which is also where AddCalculatedColumn took
                                    // the data type from.
                                    EpicorColumn colLookup = this.dataSource.FindColumn(this.ColumnDatatypeLookupEntity.Name, columnAlias, true);
                                    ColumnLookup.Add(colLookup);

                                    // Registering the AS name stops a later star from adding a
                                    // table column with the same name.
                                    columnsConsidered.Add(columnAlias);

                                    break;

                                }
                        }
                        break;
                    default:
                        break;
                }
            }

            //We have to set to not Group By, because the generated view on final select have group by = 1 for all selected columns
            if (!aggregateFound)
            {
                // With no aggregate, every column row of this subquery, plain or calculated, has
                // group-by switched off. When an aggregate was found, rows keep the flags they
                // were added with, so non-aggregate formulas stay grouped.
                this.Baq.ColumnList.Where(c => c.SubQueryID == this.SubQueryGuid)
                    .ToList()
                    .ForEach(c => c.IsGroupBy = false);
            }

            if (calculatedColumnAdded)
            {
                // The calculated-field table is added once per subquery, after all columns, and
                // only when at least one formula column exists.
                _ = this.Baq.AddCalculatedTable(this.SubQueryGuid);
            }

            if (querySpecification.WhereClause != null)
            {
                // WHERE starts at depth 0 with no parent operator. Unqualified names in it fall
                // back to the FROM table's ID.
                _ = this.ProcessBooleanExpression(querySpecification.WhereClause.SearchCondition, fromTableID, 0, null);
            }

            return baqSubQuery;
        }

        private void RecursiveUpdateFormulaTableRefs(ScalarExpression expression, Dictionary<string, string> aliasMapping)
        {
            switch(expression)
            {
                // Only the first identifier is compared. It is the table qualifier in
                // "Customer.Name" and the column itself in a bare "Name".
                case ColumnReferenceExpression cre:
                    string columnName = cre.MultiPartIdentifier.Identifiers.First().Value;
                    // With the mapping "Customer" -> "Customer1", the reference "Customer.Name"
                    // becomes "Customer1.Name".
                    if(aliasMapping.ContainsKey(columnName))
                    {
                        cre.MultiPartIdentifier.Identifiers.First().Value = aliasMapping[columnName];
                    }
                    break;

                case ParenthesisExpression pe:
                    this.RecursiveUpdateFormulaTableRefs(pe.Expression, aliasMapping);
                    break;

                case BinaryExpression be:
                    this.RecursiveUpdateFormulaTableRefs(be.FirstExpression, aliasMapping);
                    this.RecursiveUpdateFormulaTableRefs(be.SecondExpression, aliasMapping);
                    break;

                case FunctionCall fc:
                    foreach (ScalarExpression parameter in fc.Parameters)
                    {
                        this.RecursiveUpdateFormulaTableRefs(parameter, aliasMapping);
                    }
                    break;

                case CoalesceExpression ce:
                    foreach (ScalarExpression coalExpression in ce.Expressions)
                    {
                        this.RecursiveUpdateFormulaTableRefs(coalExpression, aliasMapping);
                    }
                    break;

                case CastCall cc:
                    this.RecursiveUpdateFormulaTableRefs(cc.Parameter, aliasMapping);
                    break;

                case NullIfExpression ne:
                    this.RecursiveUpdateFormulaTableRefs(ne.FirstExpression, aliasMapping);
                    this.RecursiveUpdateFormulaTableRefs(ne.SecondExpression, aliasMapping);
                    break;

                // Literal leaves hold no table reference and need no change.
                case StringLiteral _:
                case IntegerLiteral _:
                    break;
                // Any other node, such as a CASE expression, a decimal literal or a variable,
                // rejects the whole view.
                default:
                    throw new FeatureNotSupportedInDataSourceException("Epicor API: Unsupported formula scalar type: " + expression.GetType().Name, this.dataSource.Name);
            }
        }


        /// <summary>
        /// The left table reference, which may itself be a join, is added before the right one, so
        /// the parent table already has a TableID when the relation is created. Returns the parent
        /// table's unique ID.
        /// </summary>
        private string RecursiveAddTablesAndJoins(QualifiedJoin qualifiedJoin)
        {
            //Add left table to BAQ
            this.ProcessTableReference(qualifiedJoin.FirstTableReference, null);

            // The parent is the table the ON condition names on the side being read. When
            // useLeftExpression is true, that is the first operand of the leftmost comparison.
            bool useLeftExpression = true;
            //Add right table to BAQ

            var parentTableAlias = this.Baq.GetUniqueTableID(this.SubQueryGuid.ToString(), this.FindFromTableID(qualifiedJoin.SearchCondition, useLeftExpression));

            // If the left side gives no ID, the second operand of the rightmost comparison is
            // used. Setting useLeftExpression to false then makes JoinToAPI read every
            // comparison's operands the other way round.
            if (string.IsNullOrEmpty(parentTableAlias))
            {
                useLeftExpression = false;
                parentTableAlias = this.Baq.GetUniqueTableID(this.SubQueryGuid.ToString(), this.FindFromTableID(qualifiedJoin.SearchCondition, useLeftExpression));
            }

            // The join is passed in so that a derived table on the right side can take its
            // subquery type from the join type.
            string childTableAlias = this.ProcessTableReference(qualifiedJoin.SecondTableReference, qualifiedJoin);

            this.JoinToAPI(parentTableAlias, childTableAlias, qualifiedJoin, useLeftExpression);

            // For the outermost join of a FROM clause, this parent alias becomes fromTableID.
            return parentTableAlias;
        }

        private string ProcessTableReference(TableReference tableReference, QualifiedJoin qualifiedJoin)
        {
            switch (tableReference)
            {
                case QualifiedJoin join:
                    return this.RecursiveAddTablesAndJoins(join);

                case NamedTableReference namedTable:

                    {
                        return this.AddTableToBAQ(namedTable);
                    }
                case QueryDerivedTable derivedTable:
                    {
                        // The derived table's own alias is requested for its table row, but
                        // AddTable may return a different TableID.
                        var tableAlias = derivedTable.Alias.Value;

                        // The child builder writes its rows into the same Baq under its own new
                        // subquery, with a fresh alias map and no star column override.
                        EpicorSubQueryBuilder subQuery = new EpicorSubQueryBuilder(this.dataSource)
                        {
                            ColumnDatatypeLookupEntity = this.ColumnDatatypeLookupEntity,
                            SubQueryName = this.SubQueryName + "ISQ",
                            Baq = this.Baq
                        };
                            
                        // A derived table on the right of a join is typed by that join: INNER
                        // gives InnerSubQuery, LEFT OUTER gives LeftOuterSubQuery, and other join
                        // types are rejected. A derived table in FROM position or on the left of a
                        // join is an inner subquery.
                        if (qualifiedJoin != null)
                        {
                            string isqType;
                            switch (qualifiedJoin.QualifiedJoinType)
                            {
                                case QualifiedJoinType.Inner:
                                    isqType = subQueryTypeConstInner;
                                    break;

                                case QualifiedJoinType.LeftOuter:
                                    isqType = subQueryTypeConstLeftOuter;
                                    break;

                                default:
                                    throw new FeatureNotSupportedInDataSourceException($"Epicor API: Unsupported join type to subselect: { qualifiedJoin.QualifiedJoinType }", this.dataSource.Name);
                            }

                            subQuery.ProcessAbstractTSqlQueryExpression(derivedTable.QueryExpression, isqType);

                        }
                        else
                        {
                            subQuery.ProcessAbstractTSqlQueryExpression(derivedTable.QueryExpression, subQueryTypeConstInner);
                        }

                        // The child subquery is then placed in this subquery as a table of type
                        // "SQ", with an empty schema and the child's guid text as its name.
                        tableAlias = this.Baq.AddTable(this.SubQueryGuid, tableAlias, "", subQuery.SubQueryGuid.ToString(), "SQ").TableID;

                        // The alias is mapped to the inner subquery's guid text, not to a DB table
                        // name; AddNormalColumn then looks columns up under that name.
                        this.tableAliasToDBTable[tableAlias] = subQuery.SubQueryGuid.ToString();

                        return tableAlias;
                    }
                default:
                    throw new FeatureNotSupportedInDataSourceException("Epicor API: Unsupported table reference type: " + tableReference.GetType().Name, this.dataSource.Name);
            }
        }

        private string FindFromTableID(BooleanExpression expression, bool useLeftExpression)
        {
            string tableID;

            // Only the side chosen by useLeftExpression is followed down an AND/OR. So "a.x = b.x
            // AND a.y = b.y" yields "a" when reading left and "b" when reading right.
            switch (expression)
            {
                case BooleanBinaryExpression binExpression:
                    // Recurse to bypass AND !!!
                    if (useLeftExpression)
                    {
                        tableID = this.FindFromTableID(binExpression.FirstExpression, useLeftExpression);
                    }
                    else
                    {
                        tableID = this.FindFromTableID(binExpression.SecondExpression, useLeftExpression);
                    }

                    break;

                case BooleanComparisonExpression booleanComparison:
                    // Operands are cast to column references, so an ON comparison whose chosen
                    // operand is not a column reference ends in InvalidCastException.
                    ColumnReferenceExpression columnReference = (ColumnReferenceExpression)booleanComparison.FirstExpression;

                    if (!useLeftExpression)
                    {
                        columnReference = (ColumnReferenceExpression)booleanComparison.SecondExpression;

                    }

                    // The table part is the identifier just before the column name.
                    tableID = this.GetTableIDFromIdentifiers(columnReference.MultiPartIdentifier.Identifiers);
                    break;

                default:

                    throw new FeatureNotSupportedInDataSourceException("Epicor API: Unsupported TSql comparison type in join " + expression.GetType().Name, this.dataSource.Name);
            }

            return tableID;

        }

        private string GetTableIDFromIdentifiers(IEnumerable<Identifier> identifiers)
        {
            // Returns the second-to-last identifier: "dbo.Customer.Name" gives "Customer" and
            // "c.Name" gives "c". A single-part name has no such identifier, and First() throws
            // InvalidOperationException.
            return identifiers.Reverse().Skip(1).First().Value;
        }

        private string AddTableToBAQ(NamedTableReference tableOrView, string hardCodedTableAlias = null)
        {
            string tableAlias = tableOrView.Alias?.Value;

            if (tableOrView != null)
            {
                // A name without a schema has a null SchemaIdentifier, so "FROM Customer" without
                // "dbo." is sent with an empty schema.
                string tableSchema = tableOrView.SchemaObject.SchemaIdentifier?.Value ?? string.Empty;
                // The base identifier is the last part of the name, so "db.Erp.Customer" still
                // yields "Customer".
                string tableName = tableOrView.SchemaObject.BaseIdentifier.Value;

                // hardCodedTableAlias overrides an explicit alias. With neither, the base table
                // name is requested, so "FROM Erp.Customer" asks for "Customer".
                if (hardCodedTableAlias != null)
                {
                    tableAlias = hardCodedTableAlias;
                }
                else if (tableAlias == null)
                {
                    tableAlias = tableName;
                }

                // AddTable does its own mutation of TableAlias to satisify BAQ validation requirements
                IceTablesetsQueryTableDesignerRow designerTable = this.Baq.AddTable(this.SubQueryGuid, tableAlias, tableSchema, tableName, "DB");

                // Each named table row is made visible in the designer and marked as not a summary
                // table.
                designerTable.IsVisibleInDesigner = true;
                designerTable.IsSummaryTable = false;

                // The ID that AddTable settled on replaces the requested alias. Later column and
                // relation rows must refer to that ID.
                tableAlias = designerTable.TableID;

                // Registering the final ID lets AddNormalColumn recover the DB table name for
                // columns on this table.
                this.tableAliasToDBTable[tableAlias] = tableName;
            }
            else
            {
                throw new FeatureNotSupportedInDataSourceException("Epicor API: Recursive Views not yet supported", this.dataSource.Name);
            }

            return tableAlias;
        }

        private EpicorSubQueryBuilder BinaryQueryAPI(BinaryQueryExpression binaryQueryExpression)
        {
            // Both operands share the Baq and the lookup entity. For a simple "A UNION B" under
            // "MainQuery", the subqueries are named "MainQuery" and "MainQuerySQ2".
            EpicorSubQueryBuilder leftSubQuery = new EpicorSubQueryBuilder(this.dataSource)
            {
                ColumnDatatypeLookupEntity = this.ColumnDatatypeLookupEntity,
                SubQueryName = this.SubQueryName,
                Baq = this.Baq
            };

            // The left operand opens a bracket and keeps the inner type. The right operand closes
            // the bracket and is typed UnionAll.
            leftSubQuery.ProcessAbstractTSqlQueryExpression(binaryQueryExpression.FirstQueryExpression, subQueryTypeConstInner, "(");

            EpicorSubQueryBuilder rightSubQuery = new EpicorSubQueryBuilder(this.dataSource)
            {
                ColumnDatatypeLookupEntity = this.ColumnDatatypeLookupEntity,
                SubQueryName = this.SubQueryName + "SQ2",
                Baq = this.Baq
            };

            rightSubQuery.ProcessAbstractTSqlQueryExpression(binaryQueryExpression.SecondQueryExpression, subQueryTypeConstUnionAll, ")");

            // The left operand's guid becomes this builder's, so the pair is identified by its
            // first subquery.
            this.SubQueryGuid = leftSubQuery.SubQueryGuid;

            return leftSubQuery;
        }

        private void JoinToAPI(string parentTableAlias, string childTableAlias, QualifiedJoin join, bool useLeftExpression)
        {
            // Inner joins are sent as "Inner"; a full outer join is rejected.
            string joinType = "Inner";

            switch (join.QualifiedJoinType)
            {
                case QualifiedJoinType.LeftOuter:
                    joinType = "LeftOuter";
                    break;
                case QualifiedJoinType.RightOuter:
                    joinType = "RightOuter";
                    break;
                case QualifiedJoinType.FullOuter:
                    throw new FeatureNotSupportedInDataSourceException($"Epicor API: Unsupported join type: {join.QualifiedJoinType}", this.dataSource.Name);
            }

            // The relation row is created first so that each join criterion can be attached to its
            // RelationID. A missing ID becomes Guid.Empty.
            Guid relationGuid = this.Baq.AddRelation(this.SubQueryGuid, parentTableAlias, childTableAlias, joinType).RelationID.GetValueOrDefault();

            List<BooleanExpression> booleanExpressions = new List<BooleanExpression>();

            // Only the two direct operands of a top-level AND/OR are split here; deeper operands
            // are handled by the recursive call. A top-level OR is sent as "Or".
            switch (join.SearchCondition)
            {
                // The parser nests a chain of ANDs left first. So for "a.x = b.x AND a.y = b.y AND
                // a.z = b.z" the list holds "(a.x = b.x AND a.y = b.y)" and "a.z = b.z". An ON
                // condition wrapped whole in brackets is a BooleanParenthesisExpression and falls
                // to the default case.
                case BooleanBinaryExpression boolBinaryExpression:
                    booleanExpressions.Add(boolBinaryExpression.FirstExpression);
                    booleanExpressions.Add(boolBinaryExpression.SecondExpression);
                    break;

                case BooleanComparisonExpression boolComparisonExpression:
                    booleanExpressions.Add(boolComparisonExpression);
                    break;

                default:
                    throw new FeatureNotSupportedInDataSourceException("Epicor API: Unsupported TSql comparison type in join " + join.SearchCondition.GetType().Name, this.dataSource.Name);
            }

            foreach (var booleanExpression in booleanExpressions)
            {
                string andOr = string.Empty;
                // The first criterion of a relation has an empty AndOr; each later one gets the
                // joining "And" or "Or".
                if (booleanExpression != booleanExpressions.First())
                {
                    // In that example, "a.z = b.z" gets "And". The nested pair receives an empty
                    // AndOr, which JoinCriteriaToAPIRecursive passes to its first comparison while
                    // giving "And" to its second.
                    andOr = (join.SearchCondition as BooleanBinaryExpression)?.BinaryExpressionType == BooleanBinaryExpressionType.Or ? "Or" : "And";
                }

                this.JoinCriteriaToAPIRecursive(relationGuid, parentTableAlias, booleanExpression, andOr, useLeftExpression);
            }
        }

        private void JoinCriteriaToAPIRecursive(Guid relationGuid, string parentTableAlias, BooleanExpression criteria, string andOr, bool useLeftExpression)
        {
            switch (criteria)
            {
                case BooleanComparisonExpression booleanComparisonExpression:
                    // Each supported operator sets its own value. Only "<>" is accepted for
                    // inequality in join criteria; "!=" reaches the default case and throws.
                    var compOp = "="; 
                    string dataType = null;

                    switch (booleanComparisonExpression.ComparisonType)
                    {
                            case BooleanComparisonType.Equals:
                                compOp = "=";
                                break;

                            case BooleanComparisonType.GreaterThan:
                                compOp = ">";
                                break;

                            case BooleanComparisonType.GreaterThanOrEqualTo:
                                compOp = ">=";
                                break;

                            case BooleanComparisonType.LessThan:
                                compOp = "<";
                                break;

                            case BooleanComparisonType.LessThanOrEqualTo:
                                compOp = "<=";
                                break;

                            case BooleanComparisonType.NotEqualToBrackets:
                                compOp = "<>";
                                break;

                            default:
                                throw new FeatureNotSupportedInDataSourceException($"Epicor API: Unsupported join operator {booleanComparisonExpression.ComparisonType} in criteria {criteria}", this.dataSource.Name);
                        }
                    
                                      

                    IceTablesetsQueryRelationFieldDesignerRow designerCriteria = null;
                    
                    // With useLeftExpression false the operands are read the other way round,
                    // matching how the parent alias was found.
                    ScalarExpression searchExpression = booleanComparisonExpression.FirstExpression;

                    if(!useLeftExpression) 
                    { 
                        searchExpression = booleanComparisonExpression.SecondExpression; 
                    }

                    switch (searchExpression)
                    {
                        case ColumnReferenceExpression columnReferenceExpression:
                            var fieldName = columnReferenceExpression.MultiPartIdentifier.Identifiers.First().Value;

                            // The operand belongs to the parent when its qualifier equals
                            // parentTableAlias, or is a prefix whose remainder parses as an
                            // integer. For qualifier "c" and parent "c2", removing "c" leaves "2",
                            // so it matches.
                            if (fieldName == parentTableAlias || parentTableAlias.Length >= fieldName.Length &&fieldName == parentTableAlias.Substring(0,fieldName.Length) && int.TryParse(parentTableAlias.Replace(fieldName, ""), out int _))
                            {
                                // The column name is the last identifier of the parent-side
                                // operand.
                                var childColumn = columnReferenceExpression.MultiPartIdentifier.Identifiers.Last().Value;

                                dataType = this.GetFieldDataType(childColumn);
                                // The row's field is the parent-side column, typed from the lookup
                                // entity. The child side is filled in below once the other operand
                                // is known.
                                designerCriteria = this.Baq.AddRelationField(this.SubQueryGuid,
                                                                         relationGuid,
                                                                         childColumn,
                                                                         dataType,
                                                                         string.Empty,
                                                                         string.Empty,
                                                                         andOr,
                                                                         compOp,
                                                                         string.Empty,
                                                                         string.Empty);
                            }
                            else
                            {
                                // The operands are swapped, with the operator mirrored, so that
                                // the other side is first, and the comparison is then sent as a
                                // WHERE criterion on the table named by this qualifier.
                                var swappedCriteria = new BooleanComparisonExpression
                                {
                                    ComparisonType = this.MirrorComparisonType(booleanComparisonExpression.ComparisonType),
                                    FirstExpression = booleanComparisonExpression.SecondExpression,
                                    SecondExpression = booleanComparisonExpression.FirstExpression
                                };

                                _ = this.ProcessBooleanExpression(swappedCriteria, fieldName, 0, null);
                            }

                            break;
                        // CASE and COALESCE on the read side are sent as SQL text with
                        // ParentFieldIsExpr set and no data type yet. Any other operand type adds
                        // no row for this comparison.
                        case SearchedCaseExpression sre:
                            designerCriteria = this.Baq.AddRelationField(this.SubQueryGuid,
                                                                         relationGuid,
                                                                         this.ToSQLExpression(sre),
                                                                         string.Empty,
                                                                         string.Empty,
                                                                         string.Empty,
                                                                         andOr,
                                                                         compOp,
                                                                         string.Empty,
                                                                         string.Empty);
                            designerCriteria.ParentFieldIsExpr = true;
                            break;

                        case CoalesceExpression ce:
                            designerCriteria = Baq.AddRelationField(this.SubQueryGuid,
                                                                         relationGuid,                                                                         
                                                                         this.ToSQLExpression(ce),
                                                                         string.Empty,                                                                      
                                                                         string.Empty,
                                                                         string.Empty,
                                                                         andOr,
                                                                         compOp,
                                                                         string.Empty,
                                                                         string.Empty);

                            designerCriteria.ParentFieldIsExpr = true;
                            break;
                    }

                   

                    // No row exists when the comparison was redirected to WHERE or its operand
                    // type was not handled, so the child side is filled only for rows created
                    // above.
                    if (designerCriteria != null)
                    {
                        ScalarExpression secondSearchExpression = booleanComparisonExpression.SecondExpression;

                        if (!useLeftExpression)
                        {
                            secondSearchExpression = booleanComparisonExpression.FirstExpression;
                        }

                        switch (secondSearchExpression)
                        {
                            case ColumnReferenceExpression columnReferenceExpression2:

                                // The child side is the last identifier. When the parent side had
                                // no type (an expression), the child column's type from the lookup
                                // entity is used for both sides.
                                string secondFieldName = columnReferenceExpression2.MultiPartIdentifier.Identifiers.Last().Value;
                                if (dataType == null)
                                {
                                    dataType = this.GetFieldDataType(secondFieldName);
                                }
                                designerCriteria.ParentFieldDataType = dataType;
                                designerCriteria.ChildFieldName = secondFieldName;
                                designerCriteria.ChildFieldDataType = dataType;
                                
                                break;

                            case StringLiteral stringLiteral:
                                designerCriteria.ParentFieldDataType = this.dataSource.EpicorType(typeof(string).Name);
                                // For "c.Country = 'US'", the child is sent as the expression
                                // 'US', with the type name the data source gives for String.
                                designerCriteria.ChildFieldName = "'" + stringLiteral.Value + "'" ;
                                designerCriteria.ChildFieldDataType = designerCriteria.ParentFieldDataType;;
                                designerCriteria.ChildFieldIsExpr = true;
                                break;

                            // Integer literals are sent unquoted as an expression, with the type
                            // name the data source gives for Int32.
                            case IntegerLiteral integerLiteral:
                                designerCriteria.ParentFieldDataType = this.dataSource.EpicorType(typeof(int).Name);
                                designerCriteria.ChildFieldName = integerLiteral.Value;
                                designerCriteria.ChildFieldDataType = designerCriteria.ParentFieldDataType;
                                designerCriteria.ChildFieldIsExpr = true;
                                break;

                        }

                        // Join criteria are always sent with Neg false.
                        designerCriteria.Neg = false;

                    }

                    break;

                case BooleanBinaryExpression boolBinaryExpression:
                    // The left side of a nested AND/OR inherits the caller's AndOr. The right side
                    // gets this node's own operator.
                    this.JoinCriteriaToAPIRecursive(relationGuid, parentTableAlias, boolBinaryExpression.FirstExpression, andOr, useLeftExpression);
                    this.JoinCriteriaToAPIRecursive(relationGuid, parentTableAlias, boolBinaryExpression.SecondExpression, boolBinaryExpression.BinaryExpressionType == BooleanBinaryExpressionType.Or ? "Or" : "And", useLeftExpression);
                    break;

                default:
                    throw new FeatureNotSupportedInDataSourceException($"Epicor API: Unsupported join criteria : {criteria}", this.dataSource.Name);
            }
        }

        private string ToSQLExpression(TSqlFragment sqlNode)
        {
            // Used for CASE and COALESCE join operands. The text comes from the script generator,
            // not the original view text.
            var gen = new Sql140ScriptGenerator();

            gen.GenerateScript(sqlNode, out var toSQL);
            return toSQL;
        }

        private Column AddNormalColumn(string uniqueTableAlias, string columnName, string columnAlias)
        {
            // The alias must have been registered by AddTableToBAQ or by the derived-table case;
            // otherwise the indexer throws KeyNotFoundException.
            string originalTableName = this.tableAliasToDBTable[uniqueTableAlias];

            // The search runs on the source table's metadata by the real column name, not the
            // output alias.
            Column column = this.dataSource.FindColumn(originalTableName, columnName, true);

            // Bodge, but at this point we need to figure out data type-  column alias = "ud04"... Column alias = "sysrowid"
            if (column == null && columnAlias != columnName)
            {
                // This fallback searches the lookup entity by the output name, and runs only when
                // the item was renamed with AS.
                column = ColumnDatatypeLookupEntity.Columns.FirstOrDefault(c => c.ColumnName == columnAlias) ?? column;
            }

            // The schema comes from the column's table when that is an Entities.Table; otherwise
            // it is empty.
            string schemaName = (column.Table is Entities.Table tsqlTable) ? tsqlTable.Schema : "";

            string sqlDataType = column.DataSourceDataType.Name;
            // The designer column row takes the real column name for both field arguments and the
            // output alias for both alias arguments. The data type name is converted by the data
            // source.
            this.Baq.AddColumn(this.SubQueryGuid, uniqueTableAlias, schemaName, originalTableName, columnName, columnName, columnAlias, columnAlias, this.dataSource.EpicorType(sqlDataType), true);

            // The Caption attribute is set to the output alias.
            this.Baq.AddColumnAttribute(this.SubQueryGuid, uniqueTableAlias, columnName, "Caption", columnAlias);
            //No i18n for now.

            string format = string.Empty;

            // Every plain column gets the fixed display format "x(30)", whatever its data type.
            format = "x(30)"; // For now

            this.Baq.AddColumnAttribute(this.SubQueryGuid, uniqueTableAlias, columnName, "Format", format);

            return column;
        }

        private void AddCalculatedColumn(string columnName, string columnAlias, string formula, bool groupBy)
        {
            // The type comes from the lookup entity's column of that name, so an expression column
            // typed in that entity keeps its type.
            var datatype = this.GetFieldDataType(columnName);
            this.Baq.AddCalculatedColumn(this.SubQueryGuid, columnName, columnAlias, formula, columnAlias, datatype, groupBy);
        }

        // Looks up column to determin variant type then returns name for API
        private string GetFieldDataType(string fieldName)
        {
            // The search is by name on the lookup entity, not on any source table, so columns from
            // two tables with the same name get the same type.
            EpicorColumn column = this.dataSource.FindColumn(this.ColumnDatatypeLookupEntity.Name, fieldName, true);

            if (column != null)
            {
                return this.dataSource.EpicorType(column);
            }

            // Any name the lookup entity lacks is sent as the data source's String type.
            return this.dataSource.EpicorType(VariantType.String);
        }

        private IceTablesetsQueryWhereItemDesignerRow ProcessBooleanExpression(BooleanExpression expression, string fromTableID, int depth, BooleanBinaryExpressionType? parentExpressionType)
        {
            IceTablesetsQueryWhereItemDesignerRow whereClause = null;

            // Depth rises only when an AND/OR differs from its parent operator. "a=1 AND (b=2 OR
            // c=3)" reaches depth 1 and is accepted. "a=1 AND (b=2 OR (c=3 AND d=4))" reaches
            // depth 2 for its innermost comparisons and throws.
            if (depth >= 2)
            {
                throw new FeatureNotSupportedInDataSourceException("Epicor API is unable to support nesting of comparison expressions.", this.dataSource.Name);
            }

            switch (expression)
            {
                case BooleanBinaryExpression binaryExpression:
                    whereClause = this.RecursiveProcessBinaryExpression(binaryExpression, fromTableID, depth, parentExpressionType);

                    break;

                // Brackets add no depth themselves. The inner expression keeps the parent
                // operator, so only a change of operator decides depth.
                case BooleanParenthesisExpression parenthesisExpression:
                    var expr = parenthesisExpression.Expression;

                    if (expr != null)
                    {
                        whereClause = this.ProcessBooleanExpression(expr, fromTableID, depth, parentExpressionType);
                        break;
                    }

                    throw new FeatureNotSupportedInDataSourceException("Unsupported TSql comparison type " + parenthesisExpression.Expression.GetType().Name, this.dataSource.Name);

                case BooleanComparisonExpression booleanComparison:

                    whereClause = this.ProcessBooleanComparison(booleanComparison, fromTableID);

                    break;

                case BooleanIsNullExpression booleanIsNullStatement:

                    whereClause = this.ProcessIsNullComparison(booleanIsNullStatement, fromTableID);

                    break;

                case InPredicate inPredicate:

                    whereClause = this.ProcessInStatement(inPredicate, fromTableID);

                    break;


                case LikePredicate likeStatement:

                    whereClause = this.ProcessLikeStatement(likeStatement, fromTableID);

                    break;

                case BooleanNotExpression booleanNot:

                    // NOT passes its operand through at the same depth, and the returned row is
                    // negated below.
                    whereClause = this.ProcessBooleanExpression(booleanNot.Expression, fromTableID, depth, parentExpressionType);


                    break;


                default:
                    throw new FeatureNotSupportedInDataSourceException("Unsupported TSql comparison type " + expression.GetType().Name, this.dataSource.Name);
            }

            // Neg is normalised here; a flag already set, such as by ProcessIsNullComparison for
            // IS NOT NULL, survives, and NOT inverts it.
            whereClause.Neg = whereClause.Neg == true;

            if (expression is BooleanNotExpression)
            {
                whereClause.Neg = !whereClause.Neg;
            }


            return whereClause;
        }

        private IceTablesetsQueryWhereItemDesignerRow RecursiveProcessBinaryExpression(BooleanBinaryExpression expression, string fromTableID, int depth, BooleanBinaryExpressionType? parentExpressionType)
        {
            // The top-level AND/OR has no parent, so it never brackets. A nested one brackets, and
            // counts a level, only when its operator differs, so "a=1 AND b=2 AND c=3" stays flat.
            bool bracket = (expression.BinaryExpressionType != (parentExpressionType ?? expression.BinaryExpressionType));

            if (bracket)
            {
                depth++;
            }

            // Each side returns its first designer row; for a nested side, that is the row of its
            // leftmost comparison.
            IceTablesetsQueryWhereItemDesignerRow whereClause1 = this.ProcessBooleanExpression(expression.FirstExpression, fromTableID, depth, expression.BinaryExpressionType);
            IceTablesetsQueryWhereItemDesignerRow whereClause2 = this.ProcessBooleanExpression(expression.SecondExpression, fromTableID, depth, expression.BinaryExpressionType);

            // Child rows keep the Neg that ProcessBooleanExpression gave them, so a NOT inside an
            // AND/OR reaches the designer.

            if (whereClause1.TableID == whereClause2.TableID)
            {

                // The bracket opens on the left side's first row and closes on the right side's
                // first row.
                if (bracket)
                {
                    whereClause1.LeftP = "(";
                    whereClause2.RightP = ")";
                }

                // Brackets and AndOr are written only when both first rows share a TableID.
                // Otherwise the rows keep the AndOr that SetDefaultAndOr gave them.
                whereClause2.AndOr = expression.BinaryExpressionType == BooleanBinaryExpressionType.And ? "And" : "Or";
            }

            // The first row stands for the whole expression when a parent brackets or links it.
            return whereClause1;
        }

        private IceTablesetsQueryWhereItemDesignerRow ProcessBooleanComparison(BooleanComparisonExpression condition, string tableID)
        {
            // Each comparison gets a new WHERE row in this builder's subquery.
            IceTablesetsQueryWhereItemDesignerRow whereClause = this.Baq.AddEmptyWhereClause(this.Baq.WhereClauseList, this.SubQueryGuid, 0);


            ColumnReferenceExpression columnReference = condition.FirstExpression as ColumnReferenceExpression;
            if (columnReference == null)
            {
                // For "5 = c.Qty" the operands are swapped on the parse tree itself, so the column
                // is first; the comparison operator is mirrored, so "5 < c.Qty" is read as
                // "c.Qty > 5".
                var expr = condition.FirstExpression;
                condition.FirstExpression = condition.SecondExpression;
                condition.SecondExpression = expr;
                condition.ComparisonType = this.MirrorComparisonType(condition.ComparisonType);
                columnReference = condition.FirstExpression as ColumnReferenceExpression;
            }

            if (columnReference != null)
            {
                this.ProcessColumnReference(columnReference, tableID, whereClause);

            }
            else
            {
                throw new FeatureNotSupportedInDataSourceException($"Epicor API: Unsupported TSql first comparison expression: {condition.FirstExpression}", this.dataSource.Name);
            }

            // A column-to-column comparison, such as "o.ShipDate > o.OrderDate", becomes a field
            // comparison. Its right side uses the first and last identifiers and the left side's
            // type. This branch leaves CriteriaType and AndOr as AddEmptyWhereClause created them.
            columnReference = condition.SecondExpression as ColumnReferenceExpression;
            if (columnReference != null)
            {
                whereClause.ToTableID = columnReference.MultiPartIdentifier.Identifiers.First().Value;
                whereClause.ToFieldName = columnReference.MultiPartIdentifier.Identifiers.Last().Value;
                whereClause.ToDataType = whereClause.DataType;

            }
            else
            {
                switch (condition.SecondExpression)
                {
                    case IntegerLiteral integerLiteral:
                        this.ProcessIntegerLiteral(integerLiteral, whereClause);
                        break;

                    case StringLiteral stringLiteral:
                        this.ProcessStringLiteral(stringLiteral, whereClause);
                        break;

                    case VariableReference variableRef:
                        this.ProcessVariableReference(variableRef, whereClause);

                        // A variable carries no type, so the row's type is taken from the left
                        // column's entry in the lookup entity. Literals set their own type
                        // instead.
                        whereClause.DataType = this.GetFieldDataType(whereClause.FieldName);

                        break;

                    default:
                        throw new FeatureNotSupportedInDataSourceException("Epicor API: Unsupported TSql second expression type " + condition.SecondExpression.GetType().Name, this.dataSource.Name);
                }

                // CriteriaType is set before SetDefaultAndOr because that method chooses its rule
                // by it.
                whereClause.CriteriaType = (int)(CriteriaType.Criteria);

                this.SetDefaultAndOr(whereClause);
            }

            // The operator is set last, after any swap above has mirrored it.
            whereClause.CompOp = this.SqlComparisonTypeToEpicorCompOp(condition.ComparisonType);

            return whereClause;
        }

        private IceTablesetsQueryWhereItemDesignerRow ProcessIsNullComparison(BooleanIsNullExpression condition, string tableID)
        {
            // When the tested operand is not a column, the row is still added, but TableID and
            // FieldName are not set.
            ColumnReferenceExpression columnReference = condition.Expression as ColumnReferenceExpression;

            IceTablesetsQueryWhereItemDesignerRow whereClause = this.Baq.AddEmptyWhereClause(this.Baq.WhereClauseList, this.SubQueryGuid, 0);

            if (columnReference != null)
            {
                this.ProcessColumnReference(columnReference, tableID, whereClause);
            }
                
            // IS NULL and IS NOT NULL share the "ISNULL" operator and differ only in Neg.
            whereClause.CompOp = "ISNULL";
           
            // Epicor page designer expects this when ISNULL is selected in the list (it doesn't appear to come from downstream)
            whereClause.IsConst = null;

            whereClause.Neg = condition.IsNot;

            whereClause.CriteriaType = (int)CriteriaType.Criteria;

            this.SetDefaultAndOr(whereClause);

            return whereClause;
        }

        private IceTablesetsQueryWhereItemDesignerRow ProcessInStatement(InPredicate condition, string tableID)
        {
            ColumnReferenceExpression columnReference = condition.Expression as ColumnReferenceExpression;

            IceTablesetsQueryWhereItemDesignerRow whereClause = this.Baq.AddEmptyWhereClause(this.Baq.WhereClauseList, this.SubQueryGuid, 0);

            if (columnReference != null)
            {
                this.ProcessColumnReference(columnReference, tableID, whereClause);
            }

            whereClause.CompOp = "IN";

            whereClause.IsConst = null;

            // The list ID is built from two numbers drawn from Baq's generator, each from
            // 100000000 to 999999998, joined by a fixed digit. The values are then filed under
            // this ID.
            string uniqueListID = $"_where-{ this.Baq.RandomNumberGenerator.Next(100000000, 999999999) }5{ this.Baq.RandomNumberGenerator.Next(100000000, 999999999) }";

            whereClause.RValue = uniqueListID;

            // Only string and integer literals are added to the list. Any other value in the IN
            // list is left out without an error.
            foreach (var value in condition.Values)
            {
                switch (value)
                {
                    case StringLiteral stringLiteral:
                        this.Baq.AddInStatement(uniqueListID, stringLiteral.Value);
                        break;
                    case IntegerLiteral integerLiteral:
                        this.Baq.AddInStatement(uniqueListID, integerLiteral.Value);
                        break;
                }
            }

            whereClause.CriteriaType = (int)CriteriaType.Criteria;

            this.SetDefaultAndOr(whereClause);

            return whereClause;
        }

        private void SetDefaultAndOr(IceTablesetsQueryWhereItemDesignerRow whereClause)
        {
            var andOr = string.Empty;

            // Criteria rows of the same subquery and table are counted. When the new row is
            // already in WhereClauseList, "c.A = 1 AND c.B = 2" gives the first row an empty AndOr
            // and the second "And".
            if (whereClause.CriteriaType == (int)CriteriaType.Criteria)
            {
                // Decision on Where clause Type (And vs Or) is all within table

                if (this.Baq.WhereClauseList.Where(wc => wc.CriteriaType == (int)CriteriaType.Criteria && wc.SubQueryID == whereClause.SubQueryID && wc.TableID == whereClause.TableID).Count() > 1)
                {
                    andOr = "And";
                }
            }
            else if (this.Baq.WhereClauseList.Where(wc => wc.CriteriaType == (int)CriteriaType.ClosedP && wc.SubQueryID == whereClause.SubQueryID).Count() > 1)
            {
                // Rows of other criteria types count closed-bracket rows of the subquery instead,
                // and get "And" when there are more than one.
                andOr = "And";
            }

            whereClause.AndOr = andOr;
        }

        private IceTablesetsQueryWhereItemDesignerRow ProcessLikeStatement(LikePredicate condition, string tableID)
        {
            ColumnReferenceExpression columnReference = condition.FirstExpression as ColumnReferenceExpression;

            IceTablesetsQueryWhereItemDesignerRow whereClause = this.Baq.AddEmptyWhereClause(this.Baq.WhereClauseList, this.SubQueryGuid, 0);

            if (columnReference != null)
            {
                this.ProcessColumnReference(columnReference, tableID, whereClause);
            }

            whereClause.CompOp = "LIKE";

            whereClause.IsConst = null;

            // Sneaky bodge, we send through the like pattern as a "Variable" - so that parameterized query doesen't surround it with single quotes!
            var uniqueVarName = $"_where-{ this.Baq.RandomNumberGenerator.Next(100000000, 999999999) }5{ this.Baq.RandomNumberGenerator.Next(100000000, 999999999) }";

            whereClause.RValue = uniqueVarName;

            switch (condition.SecondExpression)
            {
                case IntegerLiteral integerLiteral:
                    this.ProcessIntegerLiteral(integerLiteral, whereClause);
                    break;

                case StringLiteral stringLiteral:
                    this.ProcessStringLiteral(stringLiteral, whereClause);
                    break;
            }

            whereClause.CriteriaType = (int)CriteriaType.Criteria;

            this.SetDefaultAndOr(whereClause);

            return whereClause;
        }

        private void ProcessColumnReference(ColumnReferenceExpression columnReference, string tableID, IceTablesetsQueryWhereItemDesignerRow whereClause)
        {

            // "schema.table.column" uses the middle part, "alias.column" uses the first, and a
            // bare column falls back to the caller's tableID. A four-part name throws.
            switch (columnReference.MultiPartIdentifier.Identifiers.Count())
            {
                case 3:
                    whereClause.TableID = columnReference.MultiPartIdentifier.Identifiers.Skip(1).First().Value;
                    whereClause.FieldName = columnReference.MultiPartIdentifier.Identifiers.Last().Value;
                    break;

                case 2:
                    whereClause.TableID = columnReference.MultiPartIdentifier.Identifiers.First().Value;
                    whereClause.FieldName = columnReference.MultiPartIdentifier.Identifiers.Last().Value;

                    break;

                case 1:
                    whereClause.TableID = tableID;
                    whereClause.FieldName = columnReference.MultiPartIdentifier.Identifiers.First().Value;
                    break;

                default:
                    throw new DataSourceException("Epicor API: Unexpected number of identifiers in sql column ref: " + columnReference.ToString(), this.dataSource.Name);
            }

            // The type is found by field name alone in the lookup entity. The literal handlers
            // overwrite it afterwards.
            whereClause.DataType = this.GetFieldDataType(whereClause.FieldName);
        }

        private void ProcessIntegerLiteral(IntegerLiteral integerLiteral, IceTablesetsQueryWhereItemDesignerRow whereClause)
        {
            // Integer literals keep their text as written, e.g. "42", with "int" on both sides.
            var dataType = "int";
            whereClause.IsConst = true;
            whereClause.DataType = dataType;
            whereClause.ToDataType = dataType;

            whereClause.RValue = integerLiteral.Value;
        }

        private void ProcessStringLiteral(StringLiteral stringLiteral, IceTablesetsQueryWhereItemDesignerRow whereClause)
        {
            var dataType = "nvarchar";
            whereClause.IsConst = true;
            whereClause.DataType = dataType;
            whereClause.ToDataType = dataType;

            // A null string literal value is sent as "".
            whereClause.RValue = stringLiteral.Value ?? "";
        }

        private void ProcessVariableReference(VariableReference variableRef, IceTablesetsQueryWhereItemDesignerRow whereClause)
        {
            whereClause.IsConst = true;

            whereClause.RValue = variableRef.Name;

            // The variable name, e.g. "@Company", is both the row's value and a parameter
            // registered on Baq for this subquery.
            this.Baq.AddParameter(this.SubQueryGuid, variableRef.Name);
        }

        EpicorSubQueryBuilder ProcessScalarSubquery(ScalarSubquery scalarSubQueryExpression)
        {
            // A scalar subquery becomes a sibling subquery with the same name, opened with a
            // bracket. This builder then adopts its guid, as for a set operation.
            EpicorSubQueryBuilder subQuery = new EpicorSubQueryBuilder(this.dataSource)
            {
                ColumnDatatypeLookupEntity = this.ColumnDatatypeLookupEntity,
                SubQueryName = this.SubQueryName,
                Baq = this.Baq
            };

            subQuery.ProcessAbstractTSqlQueryExpression(scalarSubQueryExpression.QueryExpression, subQueryTypeConstInner, "(");

            this.SubQueryGuid = subQuery.SubQueryGuid;

            return subQuery;
        }

        /// <summary>
        /// Returns the comparison that holds when the two operands change sides.
        /// </summary>
        private BooleanComparisonType MirrorComparisonType(BooleanComparisonType comparison)
        {
            // Only ordering operators change: "<=" becomes ">=" and ">" becomes "<". "=", "<>" and
            // all others are returned unchanged.
            switch (comparison)
            {
                case BooleanComparisonType.LessThan:
                    return BooleanComparisonType.GreaterThan;
                case BooleanComparisonType.LessThanOrEqualTo:
                    return BooleanComparisonType.GreaterThanOrEqualTo;
                case BooleanComparisonType.GreaterThan:
                    return BooleanComparisonType.LessThan;
                case BooleanComparisonType.GreaterThanOrEqualTo:
                    return BooleanComparisonType.LessThanOrEqualTo;
                default:
                    return comparison;
            }
        }

        private string SqlComparisonTypeToEpicorCompOp(BooleanComparisonType comparison)
        {
            string op;

            // Both "<>" and "!=" map to "<>". "!<", "!>" and any other type throw.
            switch (comparison)
            {
                case BooleanComparisonType.Equals:
                    op = "=";
                    break;


                case BooleanComparisonType.NotEqualToBrackets:
                    op = "<>";
                    break;


                case BooleanComparisonType.NotEqualToExclamation:
                    op = "<>";
                    break;


                case BooleanComparisonType.GreaterThan:
                    op = ">";
                    break;


                case BooleanComparisonType.GreaterThanOrEqualTo:
                    op = ">=";
                    break;

                case BooleanComparisonType.LessThan:
                    op = "<";
                    break;

                case BooleanComparisonType.LessThanOrEqualTo:
                    op = "<=";
                    break;

                default:
                    throw new FeatureNotSupportedInDataSourceException($"Epicor API: Unsupported TSql comparison type {comparison}", this.dataSource.Name);
            }

            return op;

        }

        #endregion
    }
}
