/*
 * Builds a query definition in memory as a header row plus a set of row lists (subqueries, tables,
 * relations and their fields, columns, column attributes, criteria, value sets, sorting, grouping,
 * parameters), then serializes them all to indented JSON. The constructor creates the header with
 * company, query ID, author, description and cross-company flag. Every Add method copies Company
 * and QueryID from that header onto its new row and appends it to the matching public list.
 * AddTable renames repeated table IDs and records each result in a private map that
 * GetUniqueTableID reads back. Sequence numbers come from the current list count or maximum, so
 * rows take their Seq from the order in which they are added.
 */
using IO.Swagger.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Epicor
{
    /// <summary>
    /// Callers fill the lists through the Add methods and then call ToJson; the lists are also
    /// public, so rows can be added directly, but those rows bypass the Seq numbering and the
    /// copying of Company and QueryID.
    /// </summary>
    public class EpicorBAQ
    {
        /// <summary>
        /// Table ID of the pseudo-table that holds calculated columns. AddTable never renumbers
        /// this ID, even when it repeats, and AddCalculatedColumn stamps it on every calculated
        /// column.
        /// </summary>
        public const string CalculatedColumnTableName = "Calculated";


        /// <summary>
        /// Key is the caller's table ID followed by the subquery GUID's text; the value is the ID
        /// actually stored. For example, "OrderHed" plus a subquery GUID might map to "OrderHed1".
        /// Writing the same pair again overwrites the earlier entry.
        /// </summary>
        private Dictionary<string, string> tableIDRemap = new Dictionary<string, string>();
        /// <summary>
        /// Created once per instance and handed to callers through the property below.
        /// </summary>
        private Random randomNumberGenerator = new Random();

        public Random RandomNumberGenerator
        {
            get { return randomNumberGenerator; }
        }


        public EpicorBAQ(
            string defaultCompany,
            string queryID,
            string authorID,
            string description,
            bool xCompany
        )
        {
            // All constructor arguments of the generated row are null, and only the five values
            // given here are set. Every Add method reads Company and QueryID from this row, and
            // ToJson writes it as the single element of ttDynFilterParameters.
            DynamicQueryDesigner = new IceTablesetsDynamicQueryDesignerRow(null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null)
            {
                Company = defaultCompany,
                QueryID = queryID,
                AuthorID = authorID,
                Description = description,
                XCompany = xCompany
            };
            // All lists start empty. AddSubquery relies on an empty subquery list to recognise the
            // first subquery, and the Max-based Seq calculations treat an empty list as a maximum
            // of 0.
            QuerySubQueryDesignerList = new List<IceTablesetsQuerySubQueryDesignerRow>();
            ColumnList = new List<IceTablesetsQueryFieldDesignerRow>();
            ColumnAttributeList = new List<IceTablesetsQueryFieldAttributeDesignerRow>();
            TableList = new List<IceTablesetsQueryTableDesignerRow>();
            RelationList = new List<IceTablesetsQueryRelationDesignerRow>();
            RelationFieldList = new List<IceTablesetsQueryRelationFieldDesignerRow>();
            WhereClauseList = new List<IceTablesetsQueryWhereItemDesignerRow>();
            InStatementList = new List<IceTablesetsQueryValueSetItemsDesignerRow>();
            OrderByColumnList = new List<IceTablesetsQuerySortByDesignerRow>();
            GroupByColumnList = new List<IceTablesetsQueryGroupByDesignerRow>();
            QueryParameterList = new List<IceTablesetsQueryParameterDesignerRow>();
            QueryParameterControlList = new List<IceTablesetsQueryCtrlDesignerRow>();
        }

        /// <summary>
        /// Builds the key in the same order as AddTable (table ID, then subquery ID). AddTable
        /// formats a Guid, so the string passed here must be in the Guid's default hyphenated text
        /// form to match. The method returns null for a pair that AddTable never saw.
        /// </summary>
        public string GetUniqueTableID(string subQueryID, string tableID)
        {
            if (!tableIDRemap.TryGetValue(tableID + subQueryID, out string result))
            {
                result = null;
            }
            return result;
        }
        /// <summary>
        /// Searches relations in every subquery. It prefers the first relation where the table is
        /// the child and falls back to the first where it is the parent. It returns null when the
        /// table is in no relation.
        /// </summary>
        public IceTablesetsQueryRelationDesignerRow FindRelation(string tableName)
        {
            var relation = RelationList.FirstOrDefault(r => r.ChildTableID == tableName);
            if (relation == null)
            {
                relation = RelationList.FirstOrDefault(r => r.ParentTableID == tableName);
            }
            return relation;
        }

        /// <summary>
        /// Uppercase suffix for database table names; AddTable checks dbTableName for this suffix
        /// to force table type "UD".
        /// </summary>
        public string TableNameWithUD(string tableName)
        {
            return tableName + "_UD";
        }

        /// <summary>
        /// Lowercase suffix for aliases; AddTable checks tableID for this suffix to put the
        /// renumbering digit before it.
        /// </summary>
        public string TableAliasWithUD(string tableAlias)
        {
            return tableAlias + "_ud";
        }

        /// <summary>
        /// Newtonsoft takes each JSON property name from the list property's name. The one
        /// exception is the header, which goes under ttDynFilterParameters as a one-element array.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(new
            {
                ttDynFilterParameters = new[] { DynamicQueryDesigner },
                QueryParameterControlList,
                QueryParameterList,
                QuerySubQueryDesignerList,
                RelationList,
                RelationFieldList,
                OrderByColumnList,
                WhereClauseList,
                GroupByColumnList,
                TableList,
                ColumnList,
                ColumnAttributeList,
                InStatementList
            }, Formatting.Indented);
        }

        /// <summary>
        /// The first subquery is always typed "TopLevel", whatever type the caller passes. Later
        /// subqueries keep the given type. Names are cut to at most 30 characters. Seq is the count
        /// plus one, so the third subquery gets Seq 3.
        /// </summary>
        public IceTablesetsQuerySubQueryDesignerRow AddSubquery(string subQueryName, string subQueryType)
        {
            if (!this.QuerySubQueryDesignerList.Any())
                subQueryType = "TopLevel";
            var subQuery = new IceTablesetsQuerySubQueryDesignerRow(null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null)
            {
                Company = this.DynamicQueryDesigner.Company,
                QueryID = this.DynamicQueryDesigner.QueryID,
                SubQueryID = Guid.NewGuid(),
                Name = subQueryName.Substring(0, Math.Min(subQueryName.Length, 30)),
                Type = subQueryType,
                Seq = QuerySubQueryDesignerList.Count + 1
            };
            QuerySubQueryDesignerList.Add(subQuery);
            return subQuery;
        }


        /// <summary>
        /// Returns the new table row; its TableID may differ from the tableID argument. Columns,
        /// relations and criteria must then use that stored ID, which GetUniqueTableID also
        /// returns.
        /// </summary>
        public IceTablesetsQueryTableDesignerRow AddTable(Guid subQueryID, string tableID, string dbSchemaName, string dbTableName, string tableType = "DB")
        {
            string uniqueTableID = tableID;
            if (tableID != EpicorBAQ.CalculatedColumnTableName)
            {
                // The duplicate check covers tables in every subquery, not just the one given.
                if (TableList.Any(bq => bq.TableID == tableID))
                {
                    // The suffix counts existing tables with the same database table name, not the
                    // same ID. Adding "OrderHed" for OrderHed twice gives "OrderHed" and then
                    // "OrderHed1"; a third gives "OrderHed2".
                    uniqueTableID = string.Format("{0}{1}", tableID, TableList.Count(bq => bq.DBTableName == dbTableName));
                    // For aliases ending in "_ud", the number goes before the suffix:
                    // "OrderHed_ud" with one earlier OrderHed_UD table becomes "OrderHed1_ud".
                    // Replace strips every "_ud" in the ID, not only the last one.
                    if (tableID.EndsWith("_ud"))
                        uniqueTableID = string.Format("{0}{1}_ud", tableID.Replace("_ud", ""), TableList.Count(bq => bq.DBTableName == dbTableName));
                }
            }

            // Recorded even when no renaming happened, so every added table-and-subquery pair can
            // be looked up.
            tableIDRemap[string.Format("{0}{1}", tableID, subQueryID)] = uniqueTableID;

            // A database table name ending in "_UD" overrides whatever tableType the caller
            // passed.
            if (dbTableName.EndsWith("_UD"))
                tableType = "UD";

            var bqTable = new IceTablesetsQueryTableDesignerRow(
                null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null)
            {
                Company = this.DynamicQueryDesigner.Company,
                QueryID = this.DynamicQueryDesigner.QueryID,
                SubQueryID = subQueryID,
                TableID = uniqueTableID
            };
            // Uses the maximum, not the count, so gaps are kept. For existing Seqs {1, 2, -1} the
            // next is 3. If the only table is a calculated one at -1, the next gets 0.
            bqTable.Seq = (this.TableList.Max(t => t.Seq) ?? 0) + 1;
            bqTable.DBSchemaName = dbSchemaName;
            bqTable.DBTableName = dbTableName;
            bqTable.TableType = tableType;

            this.TableList.Add(bqTable);
            return bqTable;
        }

        /// <summary>
        /// Passes empty schema and table names, so the "_UD" check cannot change the "TT" type. The
        /// Seq of -1 and hidden flag are set after AddTable has already assigned a positive Seq and
        /// stored the row.
        /// </summary>
        public IceTablesetsQueryTableDesignerRow AddCalculatedTable(Guid subQueryID)
        {
            var bqTable = AddTable(subQueryID, EpicorBAQ.CalculatedColumnTableName, "", "", "TT");
            bqTable.Seq = -1;
            bqTable.IsVisibleInDesigner = false;
            return bqTable;
        }
        /// <summary>
        /// The RelationID is a fresh GUID and is what AddRelationField needs to attach join fields.
        /// IsFK is always true and OuterJoin always false here; the join kind comes only from
        /// joinType.
        /// </summary>
        public IceTablesetsQueryRelationDesignerRow AddRelation(Guid subQueryID, string parentTableID, string childTableID, string joinType)
        {
            var bqRelation = new IceTablesetsQueryRelationDesignerRow(null, null, null, null, null, null, null, null, null, null, null, null, null)
            {
                Company = this.DynamicQueryDesigner.Company,
                QueryID = this.DynamicQueryDesigner.QueryID,
                SubQueryID = subQueryID,
                RelationID = Guid.NewGuid(),
                IsFK = true,
                ParentTableID = parentTableID,
                ChildTableID = childTableID,
                JoinType = joinType,
                OuterJoin = false
            };
            this.RelationList.Add(bqRelation);
            return bqRelation;
        }

        /// <summary>
        /// Seq runs across the relation fields of all relations, not per relation. Both sides are
        /// marked as plain fields rather than expressions, and the parentheses default to empty
        /// strings.
        /// </summary>
        public IceTablesetsQueryRelationFieldDesignerRow AddRelationField(
            Guid subQueryID, Guid relationID,
            string parentFieldName, string parentFieldDataType, string childFieldName, string childFieldDataType,
            string andOr, string compOp, string leftP = "", string rightP = "")
        {
            var bqRelationField = new IceTablesetsQueryRelationFieldDesignerRow(null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null)
            {
                Company = this.DynamicQueryDesigner.Company,
                QueryID = this.DynamicQueryDesigner.QueryID,
                SubQueryID = subQueryID,
                RelationID = relationID,
                Seq = this.RelationFieldList.Count() + 1,
                ParentFieldName = parentFieldName,
                ParentFieldDataType = parentFieldDataType,
                ParentFieldIsExpr = false,
                ChildFieldName = childFieldName,
                ChildFieldDataType = childFieldDataType,
                ChildFieldIsExpr = false,
                AndOr = andOr,
                CompOp = compOp,
                LeftP = leftP,
                RightP = rightP
            };
            this.RelationFieldList.Add(bqRelationField);
            return bqRelationField;
        }

        /// <summary>
        /// tableID is stored exactly as passed; it is not looked up in the rename map. Seq is one
        /// more than the number of columns across all subqueries, both database and calculated.
        /// </summary>
        public IceTablesetsQueryFieldDesignerRow AddColumn(
            Guid subQueryID, string tableID, string dbSchemaName, string dbTableName, string dbFieldName, string fieldName, string alias, string fieldLabel,
            string dataType, bool isGroupBy = false)
        {
            var bqColumn = new IceTablesetsQueryFieldDesignerRow(
                null, null, null, null, null, null, null, null, null, null,
                null, null, null, null, null, null, null, null, null, null,
                null, null, null, null, null, null, null, null, null, null,
                null, null, null, null, null, null, null, null)
            {
                Company = this.DynamicQueryDesigner.Company,
                QueryID = this.DynamicQueryDesigner.QueryID,
                SubQueryID = subQueryID,
                TableID = tableID,
                Seq = 1 + this.ColumnList.Count(),
                DBSchemaName = dbSchemaName,
                DBTableName = dbTableName,
                DBFieldName = dbFieldName,
                FieldName = fieldName,
                Alias = alias,
                FieldLabel = fieldLabel,
                DataType = dataType,
                IsCalculated = false,
                IsGroupBy = isGroupBy
            };
            this.ColumnList.Add(bqColumn);
            return bqColumn;
        }

        /// <summary>
        /// Has no database schema, table or field name. It is tied to the Calculated pseudo-table
        /// and carries its expression in Formula. Its Seq shares the same running count as ordinary
        /// columns.
        /// </summary>
        public IceTablesetsQueryFieldDesignerRow AddCalculatedColumn(Guid subQueryID, string fieldName, string alias, string formula, string fieldLabel, string dataType = "Decimal", bool isGroupBy = false)
        {
            var bqColumn = new IceTablesetsQueryFieldDesignerRow(
                null, null, null, null, null, null, null, null, null, null,
                null, null, null, null, null, null, null, null, null, null,
                null, null, null, null, null, null, null, null, null, null,
                null, null, null, null, null, null, null, null)
            {
                Company = this.DynamicQueryDesigner.Company,
                QueryID = this.DynamicQueryDesigner.QueryID,
                SubQueryID = subQueryID,
                TableID = EpicorBAQ.CalculatedColumnTableName,
                FieldName = fieldName,
                Alias = alias,
                Seq = 1 + this.ColumnList.Count(),
                DataType = dataType,
                IsCalculated = true,
                Formula = formula,
                FieldLabel = fieldLabel,
                IsGroupBy = isGroupBy
            };
            this.ColumnList.Add(bqColumn);
            return bqColumn;
        }

        /// <summary>
        /// Attaches a name/value pair to a column by table ID and field name. It does not check
        /// that such a column exists and gives the row no Seq.
        /// </summary>
        public IceTablesetsQueryFieldAttributeDesignerRow AddColumnAttribute(Guid subQueryID, string tableID, string fieldName, string name, string value)
        {
            var bqColumn = new IceTablesetsQueryFieldAttributeDesignerRow(null, null, null, null, null, null, null, null, null, null, null, null, null)
            {
                Company = this.DynamicQueryDesigner.Company,
                QueryID = this.DynamicQueryDesigner.QueryID,
                SubQueryID = subQueryID,
                TableID = tableID,
                FieldName = fieldName,
                AttributeName = name,
                Value = value
            };
            this.ColumnAttributeList.Add(bqColumn);
            return bqColumn;
        }

        /// <summary>
        /// The row goes only into the list the caller passes, and Seq is numbered within that list
        /// alone. ToJson writes only WhereClauseList, so rows kept in other lists are not
        /// serialized.
        /// </summary>
        public IceTablesetsQueryWhereItemDesignerRow AddEmptyWhereClause(List<IceTablesetsQueryWhereItemDesignerRow> whereClauseSubList, Guid subQueryID, Int32 criteriaType = 0)
        {
            var bqWhereClauseItem = new IceTablesetsQueryWhereItemDesignerRow(
                null, null, null, null, null, null, null, null, null, null,
                null, null, null, null, null, null, null, null, null, null,
                null, null, null, null, null)
            {
                Company = this.DynamicQueryDesigner.Company,
                QueryID = this.DynamicQueryDesigner.QueryID,
                SubQueryID = subQueryID,
                CriteriaID = Guid.NewGuid(),
                CriteriaType = criteriaType,
                Seq = this.ComputeWhereClauseSeq(whereClauseSubList),
            };
            whereClauseSubList.Add(bqWhereClauseItem);
            return bqWhereClauseItem;
        }

        /// <summary>
        /// ToDataType is set to the same type as DataType. andOr defaults to null, which suits the
        /// first criterion in a list.
        /// </summary>
        public IceTablesetsQueryWhereItemDesignerRow AddWhereClause(List<IceTablesetsQueryWhereItemDesignerRow> whereClauseSubList, Guid subQueryID,
                                                                    string tableID, string fieldName,
                                                                    string dataType, string compOp,
                                                                    string andOr = null, Int32 criteriaType = 0)
        {
            var bqWhereClauseItem = AddEmptyWhereClause(whereClauseSubList, subQueryID, criteriaType);
            bqWhereClauseItem.TableID = tableID;
            bqWhereClauseItem.FieldName = fieldName;
            bqWhereClauseItem.DataType = dataType;
            bqWhereClauseItem.ToDataType = dataType;
            bqWhereClauseItem.CompOp = compOp;
            bqWhereClauseItem.AndOr = andOr;
            return bqWhereClauseItem;
        }

        /// <summary>
        /// Marks the comparison as against a constant: IsConst is true and the literal text goes in
        /// RValue.
        /// </summary>
        public IceTablesetsQueryWhereItemDesignerRow AddWhereClauseCompareFieldToValue(List<IceTablesetsQueryWhereItemDesignerRow> whereClauseSubList, Guid subQueryID,
                                                                                       string tableID, string fieldName,
                                                                                       string dataType, string compOp,
                                                                                       string value,
                                                                                       string andOr = null, Int32 criteriaType = 0)
        {
            var bqWhereClauseItem = AddWhereClause(whereClauseSubList, subQueryID, tableID, fieldName, dataType, compOp, andOr, criteriaType);
            bqWhereClauseItem.IsConst = true;
            bqWhereClauseItem.RValue = value;
            return bqWhereClauseItem;
        }

        /// <summary>
        /// The right-hand side is another table field given by ToTableID and ToFieldName; IsConst
        /// is left unset.
        /// </summary>
        public IceTablesetsQueryWhereItemDesignerRow AddWhereClauseCompareFieldToField(List<IceTablesetsQueryWhereItemDesignerRow> whereClauseSubList, Guid subQueryID,
                                                                                       string tableID, string fieldName, string toTableID, string toFieldName,
                                                                                       string dataType, string compOp,
                                                                                       string andOr = null, Int32 criteriaType = 0)
        {
            var bqWhereClauseItem = AddWhereClause(whereClauseSubList, subQueryID, tableID, fieldName, dataType, compOp, andOr, criteriaType);
            bqWhereClauseItem.ToTableID = toTableID;
            bqWhereClauseItem.ToFieldName = toFieldName;
            return bqWhereClauseItem;
        }


        /// <summary>
        /// Adds one row per value; a set is the group of rows sharing valueSetID. Repeated values
        /// are not merged, and the row has no subquery or Seq.
        /// </summary>
        public IceTablesetsQueryValueSetItemsDesignerRow AddInStatement(string valueSetID, string value)
        {
            var bqInStatement = new IceTablesetsQueryValueSetItemsDesignerRow(null, null, null, null, null, null, null, null)
            {
                Company = this.DynamicQueryDesigner.Company,
                QueryID = this.DynamicQueryDesigner.QueryID,
                ValueSetID = valueSetID,
                ItemValue = value
            };
            this.InStatementList.Add(bqInStatement);
            return bqInStatement;
        }


        /// <summary>
        /// Takes the largest Seq plus one, so Seqs 1, 2 and 5 give 6 and an empty list gives 1.
        /// </summary>
        private Int32 ComputeWhereClauseSeq(List<IceTablesetsQueryWhereItemDesignerRow> whereClauseSubList)
        {
            return (whereClauseSubList.Max(baq => baq.Seq) ?? 0) + 1;
        }

        /// <summary>
        /// Seq runs across sort columns of all subqueries, so the order of calls decides sort
        /// priority.
        /// </summary>
        public IceTablesetsQuerySortByDesignerRow AddOrderByColumn(
            Guid subQueryGuid, string tableID, string fieldName, Boolean isAsc)
        {
            var becSortBy = new IceTablesetsQuerySortByDesignerRow(null, null, null, null, null, null, null, null, null, null, null, null)
            {
                Company = this.DynamicQueryDesigner.Company,
                QueryID = this.DynamicQueryDesigner.QueryID,
                SubQueryID = subQueryGuid,
                Seq = this.OrderByColumnList.Count + 1,
                TableID = tableID,
                FieldName = fieldName,
                IsAsc = isAsc
            };
            this.OrderByColumnList.Add(becSortBy);
            return becSortBy;

        }

        /// <summary>
        /// Each group expression gets its own GUID. Seq counts all group rows in every subquery.
        /// </summary>
        public IceTablesetsQueryGroupByDesignerRow AddGroupByExpression(Guid subQueryGuid, string expression)
        {
            var becGroupBy = new IceTablesetsQueryGroupByDesignerRow(null, null, null, null, null, null, null, null, null, null, null)
            {
                Company = this.DynamicQueryDesigner.Company,
                QueryID = this.DynamicQueryDesigner.QueryID,
                SubQueryID = subQueryGuid,
                GroupByID = Guid.NewGuid(),
                Seq = this.GroupByColumnList.Count + 1,
                Expression = expression
            };
            this.GroupByColumnList.Add(becGroupBy);
            return becGroupBy;

        }

        public IceTablesetsQueryParameterDesignerRow AddParameter(Guid subQueryGuid, string parameterName)
        {
            parameterName = parameterName.Replace("@", "");
            var existingParameter = this.QueryParameterList.FirstOrDefault(p => p.ParameterID == parameterName);
            if (existingParameter == null)
            {
                var becParameter = new IceTablesetsQueryParameterDesignerRow(null, null, null, null, null, null, null, null, null, null)
                {
                    Company = this.DynamicQueryDesigner.Company,
                    QueryID = this.DynamicQueryDesigner.QueryID,
                    ParameterID = parameterName,
                    ParameterType = "nvarchar",
                    SkipIfEmpty = false
                };
                this.QueryParameterList.Add(becParameter);

                // The control links to its parameter only through DataSource holding the cleaned
                // parameter name. Each control is a mandatory nvarchar input formatted x(8), and
                // its Seq follows the number of controls already present.
                var becParameterControl = new IceTablesetsQueryCtrlDesignerRow(null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null)
                {
                    Company = this.DynamicQueryDesigner.Company,
                    QueryID = this.DynamicQueryDesigner.QueryID,
                    ControlID = Guid.NewGuid().ToString(),
                    DataSource = parameterName,
                    DataType = "nvarchar",
                    FieldFormat = "x(8)",
                    IsMandatory = true,
                    ControlType = "Standard",
                    SourceType = 1,
                    Seq = this.QueryParameterControlList.Count + 1
                };
                this.QueryParameterControlList.Add(becParameterControl);
                return becParameter;
            }
            else
            {
                return existingParameter;
            }
        }

        /// <summary>
        /// Set only in the constructor; its Company and QueryID values are copied onto every row
        /// created afterwards.
        /// </summary>
        public IceTablesetsDynamicQueryDesignerRow DynamicQueryDesigner { get; }

        /// <summary>
        /// Getter-only, but the list itself can be changed. Its count drives subquery Seq
        /// numbering, and its emptiness decides which subquery becomes TopLevel.
        /// </summary>
        public List<IceTablesetsQuerySubQueryDesignerRow> QuerySubQueryDesignerList { get; }

        public List<IceTablesetsQueryFieldDesignerRow> ColumnList { get; }
        public List<IceTablesetsQueryFieldAttributeDesignerRow> ColumnAttributeList { get; }
        public List<IceTablesetsQueryTableDesignerRow> TableList { get; }
        public List<IceTablesetsQueryRelationDesignerRow> RelationList { get; }
        public List<IceTablesetsQueryRelationFieldDesignerRow> RelationFieldList { get; }
        public List<IceTablesetsQueryWhereItemDesignerRow> WhereClauseList { get; }
        public List<IceTablesetsQueryValueSetItemsDesignerRow> InStatementList { get; }
        public List<IceTablesetsQuerySortByDesignerRow> OrderByColumnList { get; }
        public List<IceTablesetsQueryGroupByDesignerRow> GroupByColumnList { get; }
        public List<IceTablesetsQueryParameterDesignerRow> QueryParameterList { get; }
        public List<IceTablesetsQueryCtrlDesignerRow> QueryParameterControlList { get; }
    }
}
