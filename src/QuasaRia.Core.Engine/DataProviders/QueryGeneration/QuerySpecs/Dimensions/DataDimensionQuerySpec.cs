/*
 * Builds the part of a SELECT query that belongs to one data dimension's table. Each spec is a
 * node in a tree of relatable specs, linked upward through ParentQuerySpec and downward through
 * ChildQuerySpecs. ExtractRequirementsFromSpec fills the select attributes, the filter-attribute
 * clauses and the where clauses, and sets the dimension-security flag. It also tries to move
 * single-dimension selections onto the parent's join column. AddToQuery then writes what was
 * collected into the SelectQuery and recurses into the children, so extraction has to run first.
 * QueryProperties is shared across the whole tree, which lets JoinedDimensions stop a dimension
 * from being joined twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Catalog.NonSerializedObjects.Attributes;
using QuasaRia.Core.Catalog.SerializedObjects;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.MemberSelections;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Relationships;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Columns.Calculated;
using Column = QuasaRia.Core.Data.Columns.Column;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs.Helpers;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using QuasaRia.Core.Engine.DataProviders.Sql.QueryGeneration;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs.MeasureGroups.Relatable;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs.Dimensions;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Reports.Calculations;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Reports.Olap;
using CatalogDataDimension = QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DataDimension;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySpecs.Dimensions
{
    internal class DataDimensionQuerySpec : DimensionQuerySpec, IRelatableQuerySpec
    {
        #region Constructor
        /// <summary>
        /// Filled only for schema queries, with one OR group per filter-attribute column. It is
        /// cleared at the start of each extraction, so repeated calls don't pile up duplicate
        /// groups.
        /// </summary>
        private readonly List<IWhereClause> filterAttributeWhereClauses = new List<IWhereClause>();
        private readonly DataDimension dataDimension;
        private readonly CatalogDataDimension catalogDimension;
        public DataDimensionQuerySpec(CatalogDataDimension catalogDimension, DataDimension dimension, OlapReportSpec reportSpec, SchemaProvider schema, QuerySyntaxFactory querySyntaxFactory, bool isTopLevel)
                : base(dimension, reportSpec, schema, querySyntaxFactory)
        {

            this.catalogDimension = catalogDimension;
            this.dataDimension = dimension;
            // The spec works on the object returned by Clone rather than on the catalog
            // dimension's Table itself, and then sets MainTableInQuery on that object only for a
            // top-level spec.
            this.Table = (Entity)catalogDimension.Table.Clone();

            IsTopLevelQuerySpec = isTopLevel;
            Table.MainTableInQuery = isTopLevel;

            CatalogTableName = catalogDimension.TableName;
        }
        #endregion

        #region Query Adding Methods
        /// <summary>
        /// Children run after this spec's join, using the same properties, so they see this
        /// dimension already recorded in JoinedDimensions. Filter-attribute groups are appended
        /// last, each through its own Where call, and only when ShouldAddFilterAttributes holds.
        /// </summary>
        public override void AddToQuery(SelectQuery query, QueryProperties properties)
        {
            AddSelectColumns(query, properties);
            AddWhereClauses(query);
            AddJoin(query, properties);
            foreach (IRelatableQuerySpec child in ChildQuerySpecs)
            {
                child.AddToQuery(query, properties);
            }

            // Only the top-level spec sets the FROM, naming its own table.
            if (IsTopLevelQuerySpec)
                query.From(Table);

            if (ShouldAddFilterAttributes)
            {
                foreach (var filterAttributeWhereClause in filterAttributeWhereClauses)
                {
                    query.Where(filterAttributeWhereClause);
                }
            }

        }

        public override void AddJoin(SelectQuery result, QueryProperties properties)
        {
            // The top-level spec never joins, because ShouldAddJoin needs a parent. A second spec
            // for the same DataDimension in one query skips the join because the first one
            // recorded it.
            if (ShouldAddJoin && !properties.JoinedDimensions.Contains(dataDimension))
            {
                QuerySpecHelper.AddJoin(result, this);
                properties.JoinedDimensions.Add(dataDimension);
            }
        }

        public virtual void RegisterChildQuerySpec(IRelatableQuerySpec childQuerySpec, Relationship relationshipToChild, ICatalogProvider catalogProvider)
        {
            QuerySpecHelper.RegisterChildQuerySpec(this, childQuerySpec, relationshipToChild, catalogProvider);
        }

        public UniqueList<IRelatableQuerySpec> ChildQuerySpecs { get; } = new UniqueList<IRelatableQuerySpec>();

        /// <summary>
        /// Order matters here: the select attributes come first, then the filter-attribute groups
        /// for schema queries, then ExtractWhereClauses. That last step may push clauses to the
        /// parent and may set RequiredForDimensionSecurity.
        /// </summary>
        public override void ExtractRequirementsFromSpec(Cube catalogCube, CalculationDependencies calcDependencies, IEnumerable<BucketingDimension> bucketingDimensions)
        {
            filterAttributeWhereClauses.Clear();

            var joinedDimensions = QuerySpecHelper.FindAllDimensions(reportSpec, calcDependencies, bucketingDimensions);

            AddRelevantDimensionsToSelectColumns(joinedDimensions);
            if (reportSpec.IsSchemaQuery)
            {
                // Criteria for the same column are OR-ed together, and each column becomes a
                // separate entry. For example, Region=East, Region=West and Status=Open give
                // (Region=East OR Region=West) and (Status=Open).
                foreach (var filterGroups in catalogDimension.MemberSelectionProperties.FilterAttributes.GroupBy(a=>a.Column)) 
                {
                    var conjunction = querySyntaxFactory.Where.Conjunctions.Or();
                    foreach(var columnValue in filterGroups)
                    {
                        {
                            // Runs on each criterion before it is turned into a clause. A null
                            // clause is skipped, and a group that ends up empty adds nothing.
                            QuerySpecHelper.UpdateLinkCriteriaColumns(columnValue, this, schema.CatalogProvider);
                            var whereClause = this.querySyntaxFactory.Where.WhereClauseFromLinkCriteria(columnValue);
                            if (whereClause != null)
                                conjunction.Where(whereClause);
                        }
                    }
    
                    if (!conjunction.IsEmpty)
                        this.filterAttributeWhereClauses.Add(conjunction);
                }
            }
       
            ExtractWhereClauses();

        }

        /// <summary>
        /// Passes the call to the three-argument overload, which works out its own joined
        /// dimensions through QuerySpecHelper.FindAllDimensions.
        /// </summary>
        public void ExtractRequirementsFromSpec(Cube catalogCube, CalculationDependencies calcDependencies, IEnumerable<BucketingDimension> bucketingDimensions, UniqueList<Dimension> joinedDimensions)
        {
            ExtractRequirementsFromSpec(catalogCube, calcDependencies, bucketingDimensions);
        }

        public override void AddSelectColumns(SelectQuery query, QueryProperties properties)
        {
            properties.SelectedDimensions.AddRange(SelectedDimensions);

            // Finds the nearest RelatableMeasureGroupQuerySpec above this spec. Its table, or null
            // when there is none, goes to the helper together with this spec's table and catalog
            // name.
            var measureGroupQuerySpec = FindAncestorMeasureGroupQuerySpecRecursive(ParentQuerySpec);
 

            QuerySpecHelper.AddSelectColumns(
                query,
                properties,
                selectClauseAttributes,
                Table,
                CatalogTableName,
                IsSchemaQuery,
                measureGroupQuerySpec?.Table
            );
            QuerySpecHelper.AddFakeMeasureToQuery(fakeMeasureInjectionDimension,Table, query);
       
        }

        /// <summary>
        /// For this spec's own dimension, it selects the code attribute, the caption when present
        /// and every key column. For a column attribute of this dimension that exists in the
        /// database, it selects just that attribute. Any other dimension is ignored.
        /// </summary>
        public override void AddRelevantDimensionsToSelectColumns(IEnumerable<Dimension> dimensions)
        {

             foreach (var relevantDimension in dimensions)
            {
                // Add the *main* attribute that has data to the column. e.g. "Account.GLName" exists in our catalog as a primitive.
                if (relevantDimension == dataDimension)
                {
                    SelectedDimensions.Add(relevantDimension);
                    selectClauseAttributes.Add(dataDimension.CodeAttributeDimension);
                    if (dataDimension.HasCaptions)
                        selectClauseAttributes.Add(dataDimension.CaptionAttributeDimension);

                    foreach (var keyColumn in dataDimension.KeyColumns)
                    {
                        selectClauseAttributes.Add(keyColumn);
                    }
                }

                else if (relevantDimension is ColumnAttributeDimension columnAttributeDimension
                         && IsDimensionRelevant(relevantDimension)
                         && AttributeExistsInDatabase(columnAttributeDimension))
                {
                    SelectedDimensions.Add(relevantDimension);
                    selectClauseAttributes.Add(columnAttributeDimension);
                }
            }
        }

        public override bool IsDimensionRelevant(Dimension dimension)
        {
            // A dimension is relevant when it is this dimension itself or a
            // ColumnAttributeDimension whose parent is this dimension.
            return dimension == dataDimension
                    || (dimension is ColumnAttributeDimension columnAttributeDimension
                    && columnAttributeDimension.ParentDimension == dataDimension);
        }

        #endregion

        #region Query Object/Parameter Creators
        public override bool ShouldRunQuery
        {
            get
            {
                // A spec with no select columns of its own still runs when any direct child has
                // select columns or reports that its own children do.
                if (!HasSelectColumns)
                {
                    return ChildQuerySpecs.Any(c => c.HasSelectColumns || c.ChildrenHaveSelectColumns);
                }

                return true;
            }
        }

        public virtual bool ShouldAddJoin
        {
            get
            {
                // Only a child spec joins, and only when it contributes something, as judged by
                // ShouldAddFilterAttributes.
                var shouldAddJoin = ParentQuerySpec != null;
                if (shouldAddJoin)
                    shouldAddJoin = ShouldAddFilterAttributes;
                return shouldAddJoin;
            }
        }



        public bool ShouldAddFilterAttributes
        {
            get
            {
                // True as soon as this spec has select columns, a where clause, children with
                // either, or is needed for dimension security. Otherwise the answer comes only
                // from whether a direct DataDimensionQuerySpec child is needed for security.
                if (!HasSelectColumns && !HasWhereClause && !QuerySpecHelper.ChildrenHaveSelectColumns(this) && !ChildrenHaveWhereClause && !RequiredForDimensionSecurity)
                {
                    return ChildQuerySpecs.OfType<DataDimensionQuerySpec>().Any(c => c.RequiredForDimensionSecurity);
                }

                return true;
            }
        }

        public virtual Entity Table { get; protected set; }
        public override string QueryIdentifier => Table.ToString();

        public string CatalogTableName { get; protected set; }

        public override bool ChildrenHaveWhereClause => QuerySpecHelper.ChildrenHaveWhereClause(this);

        public virtual bool ChildrenHaveSelectColumns => QuerySpecHelper.ChildrenHaveSelectColumns(this);
        #endregion

        public CatalogDataDimension Dimension => catalogDimension;

        public bool RequiredForDimensionSecurity { get; set; }

        public Relationship RelationshipToParent { get; set; }

        public IRelatableQuerySpec ParentQuerySpec { get; set; }


        public Column DatabaseColumn(ICatalogProvider catalogProvider, string catalogTableName, string columnName)
        {
            Column column = null;
            // The match on catalog table name ignores case. On a mismatch, or when the catalog
            // finds no column, the result is null. A column that is found may be swapped for a
            // planning-hierarchy substitute taken from the ancestor measure group.
            if (CatalogTableName.Equals(catalogTableName, StringComparison.OrdinalIgnoreCase))
            {
                column = catalogProvider.DatabaseColumn(catalogTableName, columnName, Table);
                if (column != null)
                {
                    column = FindSubstituteColumnInAncestorMeasureGroupQuerySpec(column);
                }
            }

            return column;
        }

        /// <summary>
        /// This is the receiving end of PushWhereClauseToParentQuerySpec. It returns true only when
        /// the table matches, the column names a ColumnAttributeDimension of this dimension and the
        /// helper builds a clause. That clause is then kept in this spec's whereClauses.
        /// </summary>
        public bool PushWhereClause(string tableName, string columnName, SingleDimensionSelection selection)
        {
            bool query = false;
            if (CatalogTableName.Equals(tableName, StringComparison.OrdinalIgnoreCase))
            {
                if (dataDimension.Attribute(columnName) is ColumnAttributeDimension attributeDimension)
                {
                    var whereClause = QuerySpecHelper.PushWhereClause(attributeDimension, selection, Table, CatalogTableName, this.querySyntaxFactory);
                    if (whereClause != null)
                    {
                        this.whereClauses.Add(whereClause);
                        query = true;
                    }
                }
            }
            return query;
        }

        /// <summary>
        /// Adds this spec's pair first and then recurses depth-first. Only DataDimensionQuerySpec
        /// children are visited, so other child kinds and anything below them are not listed.
        /// </summary>
        public void LoadTablesInUse(List<TableAndCatalogTableName> tables)
        {
            tables.Add(new TableAndCatalogTableName(CatalogTableName, Table));

            foreach (DataDimensionQuerySpec child in this.ChildQuerySpecs.OfType<DataDimensionQuerySpec>())
            {
                child.LoadTablesInUse(tables);
            }
        }

        public AttributeDimension AttributeDimension(string tableName, string parentDimensionAttributeName)
        {
            return dataDimension.Attribute(parentDimensionAttributeName);
        }

        

        public void AddLookupDimensionRelatedColumnToSelectClause(ColumnAttributeDimension parentAttributeDimension)
        {
            // Allows only attributes of this spec's own dimension, so the added select column
            // belongs to this spec's table.
            Contract.Requires<ArgumentException>(parentAttributeDimension.ParentDimension == dimension, "Lookup dimension does not match the QuerySpec's dimension.");


            SelectedDimensions.Add(parentAttributeDimension);
            selectClauseAttributes.Add(parentAttributeDimension);
        }

        #region Private
        private bool ApplySelection(Dimension dimension)
        {
            // A dimension qualifies when it is relevant and VerifyDimensionExists also accepts it.
            return IsDimensionRelevant(dimension) && VerifyDimensionExists(dimension);
        }

        private void ExtractWhereClauses()
        {
            // Security selections that cover a single dimension are handled like report
            // selections. Those that span several dimensions are handled in the loop further down.
            IEnumerable<ISelection> dimensionSecuritySelections = 
                from s in this.reportSpec.DimensionSecuritySelections
                where s.Dimensions.Count() == 1
                select s;
           

            foreach (var selection in this.reportSpec.Selections.Union(dimensionSecuritySelections).Where(s => !s.IsEmpty))
            {
                // Every dimension in the selection must be relevant and must exist. A selection
                // that also touches another dimension is not applied here.
                if (selection.Dimensions.All(d => IsDimensionRelevant(d) && VerifyDimensionExists(d)))
                {
                    // The clause is built only against this spec's own table.
                    TableAndCatalogTableName[] catalogTablesPairs = {new TableAndCatalogTableName(CatalogTableName, Table)};
                    var whereClause = SelectionQueryGeneration.ToQuery(selection, catalogTablesPairs, querySyntaxFactory);
                    if (whereClause != null)
                    {

                        // The clause stays local only when it could not be moved to the parent.
                        if (!PushWhereClauseToParentQuerySpec(selection))
                        {
                            whereClauses.Add(whereClause);
                        }
                    }
                }
            }

            // NOTE: Area dependent securities of more than 1 dimension on this dimension aren't added, this is correct.

            foreach (var selection in this.reportSpec.DimensionSecuritySelections.Where(s => !s.IsEmpty && s.Dimensions.Count() > 1))
            {
                // A multi-dimension security selection adds no clause here. When any of its
                // dimensions applies, it only marks this spec as needed for security, which keeps
                // it joined through ShouldAddFilterAttributes.
                if (selection.Dimensions.Any(d => ApplySelection(d)))
                {
                    RequiredForDimensionSecurity = true;
                }
            }

            TryAddWhereClauseForActiveAttribute();
        }

        private bool PushWhereClauseToParentQuerySpec(ISelection selection)
        {

            bool pushed = false;

            if (RelationshipToParent != null)
            {
                // With a join other than a left join, the parent's link column equals the matched
                // child column. Filtering the parent column by the same selection therefore keeps
                // the same rows. Left joins are never pushed.
                if (RelationshipToParent.JoinType != JoinType.Left)
                {
                    SingleDimensionSelection singleDimensionSelection = selection as SingleDimensionSelection;
                    // A compound selection qualifies only when it wraps exactly one selection, and
                    // that selection is a SingleDimensionSelection.
                    if (singleDimensionSelection == null && selection is CompoundSelection asCompoundSelection
                        && asCompoundSelection.Selections.Count() == 1)
                    {
                        singleDimensionSelection = asCompoundSelection.Selections.First() as SingleDimensionSelection;
                    }
                    if (singleDimensionSelection != null)
                    {
                        var selectionDimension = singleDimensionSelection.Dimension;
                        var nullMember = NullMember.Get(selectionDimension);
                        // A selection that contains the null member is not pushed.
                        if (!singleDimensionSelection.Contains(nullMember, RelatedMemberVariableComparison.EffectiveMember))
                        {
                            ColumnAttributeDimension searchAttribute = selectionDimension as ColumnAttributeDimension;
                            // A selection on the dimension itself is matched through its code
                            // attribute.
                            if (selectionDimension == this.dataDimension)
                            {
                                searchAttribute = dataDimension.CodeAttributeDimension;
                            }
                            if (searchAttribute != null)
                            {
                                var attribute = catalogDimension.Attribute(searchAttribute.UniqueName);
                                var linkColumns = RelationshipToParent.LinkCriteria.OfType<ColumnsEqual>(); ;
                                foreach (var col in attribute.Sources)
                                {
                                    foreach (var link in linkColumns)
                                    {
                                        // Both the table and the column name are compared ignoring
                                        // case. For example, for the link Orders.CustomerId =
                                        // Customer.Id and a code attribute sourced from
                                        // Customer.Id, the parent is asked to push on ("Orders",
                                        // "CustomerId").
                                        if (link.RightTableName.Equals(col.CatalogTableName, StringComparison.OrdinalIgnoreCase) && link.RightColumn.Equals(col.ColumnName, StringComparison.OrdinalIgnoreCase))
                                        {

                                            // Each matching link overwrites pushed, so the result
                                            // reflects the last matching attempt.
                                            pushed = ParentQuerySpec.PushWhereClause(link.LeftTableName, link.LeftColumn, singleDimensionSelection);

                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }
            return pushed;
        }

        /// <summary>
        /// The filter is added only for schema queries on a dimension that has an active attribute,
        /// and only when the report asks for inactive members to be excluded.
        /// </summary>
        private void TryAddWhereClauseForActiveAttribute()
        {
            // Only top level results need a filter for the Active Attribute
            // We allow inactive members in the schema query if it was requested by the client.
            if (reportSpec.IsSchemaQuery && dataDimension.HasActiveAttribute && reportSpec.ExcludeInactiveMembersInSchemaQuery)
            {
                // Get the Active Attribute from the Catalog Dimension (which has the column limitations and so on)
                // For findings which column maps to the Active Attribute, and add a WHERE clause filter.

                var activeAttribute = catalogDimension.MemberSelectionProperties.ActiveAttribute;

                // The contracts require an active attribute, no Negate, and a top-level spec.
                Contract.RequiresNotNull(activeAttribute != null, "Expected an ActiveAttribute at MemberSelectionProperties.ActiveAttribute");
                Contract.Requires(!activeAttribute.Negate, "`Negate` has not been implemented on ActiveAttribute yet.");
                Contract.Requires(IsTopLevelQuerySpec, "IsTopLevelQuerySpec");

                var attributeDimension = dataDimension.Attribute(activeAttribute.Column);

                var columnAttribute = (ColumnAttributeDimension)dataDimension.Attribute(activeAttribute.Column);
                // The active attribute must map to exactly one column source, and Single relies on
                // that.
                Contract.Requires(columnAttribute.Sources.Count == 1, "Expected 1 Column Source to be related to the ActiveAttribute field.");
                var columnSource = columnAttribute.Sources.Single();

                // The Values string is split on ColumnValueSeparator and empty pieces are dropped.
                // Each value becomes a member whose identifier and display value are the same. For
                // example, with "A" and "B" around a separator the result is column IN (A, B).
                var activeValues = activeAttribute
                                        .Values
                                        .Split(ActiveAttribute.ColumnValueSeparator, StringSplitOptions.RemoveEmptyEntries)
                                        .Select(activeValue =>
                                        {
                                            var value = new Variant(activeValue);
                                            return dataDimension.CreateNonDatabaseMember(value, value); // Display value will be the same as the identifier.
                                        });

                IWhereClause activeClause = querySyntaxFactory.Where.OnMultipleValues(columnSource.Column, WhereOperator.In, activeValues);

                whereClauses.Add(activeClause);
            }
        }

        private Column FindSubstituteColumnInAncestorMeasureGroupQuerySpec(Column column)
        {

            var finalColumn = column;

            var measureGroupQuerySpec = FindAncestorMeasureGroupQuerySpecRecursive(ParentQuerySpec);

            if (measureGroupQuerySpec != null)
            {
                // A substitute is looked for only when an ancestor measure group exists and has
                // substitute columns. Otherwise the column is returned as it came.
                if (measureGroupQuerySpec.PlanningHierarchySubstituteColumns.IsNotNullOrEmpty())
                {
                    finalColumn = QuerySpecHelper.SubstitutePlanningHierarchyColumn(measureGroupQuerySpec.PlanningHierarchySubstituteColumns, Table, column, measureGroupQuerySpec.Table);
                }
            }

            return finalColumn;
        }

        /// <summary>
        /// Walks up through ParentQuerySpec and returns the first RelatableMeasureGroupQuerySpec it
        /// meets, or null when the chain ends. Callers pass ParentQuerySpec, so this spec itself is
        /// never returned.
        /// </summary>
        private RelatableMeasureGroupQuerySpec FindAncestorMeasureGroupQuerySpecRecursive(IRelatableQuerySpec parentQuerySpec)
        {
            RelatableMeasureGroupQuerySpec result = null;
            if (parentQuerySpec != null)
            {
                if (parentQuerySpec is RelatableMeasureGroupQuerySpec measureGroupQuerySpec)
                {
                    result = measureGroupQuerySpec;
                }
                else
                {
                    result = FindAncestorMeasureGroupQuerySpecRecursive(parentQuerySpec.ParentQuerySpec);
                }
            }

            return result;
        }

        #endregion
    }
}
