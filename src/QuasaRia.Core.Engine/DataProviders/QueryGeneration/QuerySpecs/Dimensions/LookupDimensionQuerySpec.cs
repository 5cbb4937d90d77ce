using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Catalog.SerializedObjects;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Relationships;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Engine.Schema.Lookups;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs.Helpers;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs.MeasureGroups.Relatable;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing;
using QuasaRia.Core.Olap.Elements.Dimensions.Lookups;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Members.Scoped.Ranges;
using QuasaRia.Core.Olap.Reports.Calculations;
using QuasaRia.Core.Olap.Selections;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySpecs.Dimensions
{
    /// <summary>
    /// Query spec for a lookup dimension: it adds no table of its own but contributes its
    /// selections and where clauses to its parent spec through the single ColumnsEqual link in
    /// RelationshipToParent.
    /// </summary>
    internal class LookupDimensionQuerySpec : DimensionQuerySpec, IRelatableQuerySpec
    {
        private readonly LookupDimension lookupDimension;

        #region Properties
        /// <summary>
        /// The query only runs when at least one relevant dimension was selected, so an unused
        /// lookup adds nothing to the generated SQL.
        /// </summary>
        public override bool ShouldRunQuery
        {
            get
            {
                return SelectedDimensions.Any();
            }
        }

        public override string QueryIdentifier
        {
            get
            {
                return dimension.Name;
            }
        }

        public Relationship RelationshipToParent { get; set; }

        public Entity Table
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public string CatalogTableName
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Always false: a lookup never adds its own join, its columns are reached through the
        /// parent attribute column.
        /// </summary>
        public bool ShouldAddJoin
        {
            get
            {
                return false;
            }
        }

        public override bool ChildrenHaveWhereClause
        {
            get
            {
                return false;
            }
        }

        public IRelatableQuerySpec ParentQuerySpec { get; set; }

        /// <summary>
        /// A new empty list on every read, so children added to the returned list are never kept.
        /// </summary>
        public UniqueList<IRelatableQuerySpec> ChildQuerySpecs
        {
            get
            {
                return new UniqueList<IRelatableQuerySpec>();
            }
        }

        public bool ChildrenHaveSelectColumns
        {
            get
            {
                return false;
            }
        }

        public override bool HasSelectColumns
        {
            get
            {
                return SelectedDimensions.Any();
            }
        }
        #endregion

        #region Constructors
        public LookupDimensionQuerySpec(LookupDimension dimension, QuasaRia.Core.Reports.Olap.OlapReportSpec reportSpec, SchemaProvider schema, QuerySyntaxFactory querySyntaxFactory)
            : base(dimension, reportSpec, schema, querySyntaxFactory)
        {
            this.lookupDimension = dimension;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Dimensions are only added when there is no ancestor measure group or that measure group
        /// will itself run; otherwise the parent column would be requested for a query that never
        /// executes.
        /// </summary>
        public override void AddRelevantDimensionsToSelectColumns(IEnumerable<Dimension> dimensions)
        {
            RelatableMeasureGroupQuerySpec ancestorMeasureGroupQuerySpec = FindAncestorMeasureGroupQuerySpec(this);
            if (ancestorMeasureGroupQuerySpec == null || ancestorMeasureGroupQuerySpec.ShouldRunQuery)
            {
                foreach (Dimension d in dimensions)
                {
                    if (IsDimensionRelevant(d))
                    {
                        this.SelectedDimensions.Add(d);
                        // Without a parent relationship the dimension is still recorded but
                        // nothing is pushed to a parent, and GetRelatedAttribute is not called
                        // because it requires RelationshipToParent.
                        if (RelationshipToParent != null)
                        {
                            GetRelatedAttribute(out string parentDimensionAttributeName, out ColumnAttributeDimension parentAttributeDimension, out AttributeDimension lookupAttributeDimensionInRelationship);
                            // Need to add the parent dimension attribute because we don't have the lookup dimension on the fact table.
                            this.ParentQuerySpec.AddLookupDimensionRelatedColumnToSelectClause(parentAttributeDimension);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only does work when something was selected, so LookupDimensions stays untouched for an
        /// unused lookup.
        /// </summary>
        public override void AddSelectColumns(SelectQuery query, QueryProperties properties)
        {
            if (SelectedDimensions.Any())
            {
                properties.SelectedDimensions.AddRange(SelectedDimensions);
                if (RelationshipToParent != null)
                {
                    GetRelatedAttribute(out string parentDimensionAttributeName, out ColumnAttributeDimension parentAttributeDimension, out AttributeDimension lookupAttributeDimensionInRelationship);
                    // Track that we have used this lookup within the view so that the it doesn't look for the column
                    // on the fact table because it doesn't exist there anymore.
                    properties.LookupDimensions[lookupDimension] = parentAttributeDimension;
                }
            }
        }

        /// <summary>
        /// Select columns are added before where clauses; the order matters only in that both write
        /// into the parent's query state.
        /// </summary>
        public override void AddToQuery(SelectQuery query, QueryProperties properties)
        {
            // Because we are a lookup dimension we can't simply add a table to the query (the way we would normally for a reference dimension).
            // Rather, we need to add our columns and where clause to the parent's columns and where clause.
            AddSelectColumns(query, properties);
            AddWhereClauses(query);
        }

        /// <summary>
        /// Selection of columns runs before where clause extraction, which reads ParentQuerySpec
        /// and RelationshipToParent, so both must be set before this call.
        /// </summary>
        public override void ExtractRequirementsFromSpec(Cube catalogCube, CalculationDependencies calcDependencies, IEnumerable<BucketingDimension> bucketingDimensions)
        {
            UniqueList<Dimension> dimensions = QuerySpecHelper.FindAllDimensions(reportSpec, calcDependencies, bucketingDimensions);
            AddRelevantDimensionsToSelectColumns(dimensions);
            ExtractWhereClauses();
        }

        /// <summary>
        /// Relevant means the lookup dimension itself or any LookupAttributeDimension whose
        /// ParentDimension is this lookup, for example its code or description attribute.
        /// </summary>
        public override bool IsDimensionRelevant(Dimension dimension)
        {
            bool result = this.lookupDimension == dimension;
            if (!result)
            {
                result = ((dimension as LookupAttributeDimension)?.ParentDimension == this.lookupDimension);
            }
            return result;
        }

        public void RegisterChildQuerySpec(IRelatableQuerySpec childQuerySpec, Relationship relationshipToChild, ICatalogProvider catalogProvider)
        {
            throw new NotImplementedException("LookupDimensions cannot have child dimensions.");
        }

        /// <summary>
        /// joinedDimensions is ignored; a lookup never joins, so the overload just forwards.
        /// </summary>
        public void ExtractRequirementsFromSpec(Cube catalogCube, CalculationDependencies calcDependencies, IEnumerable<BucketingDimension> bucketingDimensions, UniqueList<Dimension> joinedDimensions)
        {
            this.ExtractRequirementsFromSpec(catalogCube, calcDependencies, bucketingDimensions);
        }

        /// <summary>
        /// Always null: the lookup has no database column of its own.
        /// </summary>
        public Column DatabaseColumn(ICatalogProvider catalogProvider, string catalogTableName, string columnName)
        {
            return null;
        }

        public bool PushWhereClause(string tableName, string columnName, SingleDimensionSelection selection)
        {
            // Where clauses are applied to our parents.
            return false;
        }

        /// <summary>
        /// tableName is ignored; attributes are always resolved against the lookup dimension, which
        /// is why GetRelatedAttribute can pass null.
        /// </summary>
        public AttributeDimension AttributeDimension(string tableName, string parentDimensionAttributeName)
        {
            return this.lookupDimension.Attribute(parentDimensionAttributeName);
        }

        public void AddLookupDimensionRelatedColumnToSelectClause(ColumnAttributeDimension parentAttributeDimension)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Handles adding to our parent's flat where clause based on the selections from the report.
        /// To do this we must inspect our parent's flat where clause.  This is factored to be a bit
        /// complex with lots of steps, but it is because the behavior needs to be slightly different
        /// when we haven't added one of our lookup attribute dimensions (code or description) to the
        /// report.  Additionally, when we are a many-to-many relationship (through a lookup dimension)
        /// we may have selections against both our lookup attribute dimensions and our parent table's
        /// column.
        /// 
        /// Consider an example with an address and zip code lookup dimension in a many-to-many relationship.
        /// 1. Selection is provided for a street.  In this case, we will need to upgrade our
        ///     selection to include the zip code identified in the lookup as the flat where clause does not know
        ///     about the street and wouldn't fill this in.  This is handled by the LookupDimension selections.
        /// 2. Selection is provided for a full address.  In this case, we want to consolidate
        ///     all of our selections to set the full where clause against the id.
        /// </summary>
        private void ExtractWhereClauses()
        {
            // With no parent relationship there is nothing to push filters into, so report
            // selections on this lookup are not applied here.
            if (RelationshipToParent != null)
            {
                // We can only use measure group filters that relate to the whole address, not just a part.
                // E.g., we can't use Address.StreetName because that would be an entirely different address.
                // We could keep this criteria if it was the full address, though.  We also need to add 
                // our parent dimension attribute column because we have a lookup dimension.
                IEnumerable<ISelection> criteria =
                    reportSpec.DimensionSecuritySelections.Where(s => s.Dimensions.Count() == 1);
                GetRelatedAttribute(out string parentDimensionAttributeName, out ColumnAttributeDimension parentAttributeDimension, out AttributeDimension lookupAttributeDimensionInRelationship);
                // Union removes duplicates, so a selection that appears both in the report and in
                // security criteria is counted once.
                IEnumerable<ISelection> allSelections = reportSpec.Selections.Union(criteria);

                // start finding relevant rows in the lookup dimension 
                LookupDimensionHelper lookupDimensionHelper = new LookupDimensionHelper(this.lookupDimension, allSelections);

                // When no selection touches this lookup, no where clause is pushed and the parent
                // is left unfiltered.
                if (lookupDimensionHelper.HasRelevantLookupSelections)
                {
                    // Looking into the relationship in the lookup dimension we can tell what column we need to
                    // explicitly filter on the parent table with.  E.g., we need to only select the rows where
                    // CDC_BD_ZIP = '1234' not where LU_BD_ZIP_C = 'asdf'. These become values of a single dimension
                    // selection.
                    SingleDimensionSelection selection = new SingleDimensionSelection(parentAttributeDimension);
                    IEnumerable<Member> filteredMembers = lookupDimensionHelper.GetFilteredMembers(lookupAttributeDimensionInRelationship);
                    // Each matching lookup row is turned into a member of the parent column, so
                    // the parent is filtered by the linking code values.
                    if (filteredMembers.Any())
                    {
                        foreach (Member member in filteredMembers)
                        {
                            // on the address dimension we need to lookup by the code, not the description
                            Member matchingMember = CreateMember(member, parentAttributeDimension);
                            selection.Add(matchingMember);
                        }
                    }
                    else
                    {
                        // No members were returned from the lookup, so we negate a range that spans
                        // every row in the lookup.
                        selection.Negate = true;
                        // The helper is rebuilt with no selections so it returns every row; the
                        // min and max codes then bound a range that covers them all. For example
                        // codes 3, 7 and 12 give the range 3 to 12, and negating it excludes every
                        // linked row, so the report returns no matching data.
                        LookupDimensionHelper addressMapComplete = new LookupDimensionHelper(lookupDimension, Enumerable.Empty<ISelection>());
                        var ids = addressMapComplete.GetFilteredMembers(lookupAttributeDimensionInRelationship).OrderBy(m => m.CodeValue);
                        // First and Last throw when the lookup has no rows at all.
                        Variant minId = ids.First().CodeValue;
                        Variant maxId = ids.Last().CodeValue;
                        Member minMember = parentAttributeDimension.CreateNonDatabaseMember(minId, minId);
                        Member maxMember = parentAttributeDimension.CreateNonDatabaseMember(maxId, maxId);
                        RangeMember rangeMember = new RangeMember(minMember, maxMember);
                        selection.Add(rangeMember);
                    }

                    // The return value is ignored; whether the parent accepts the clause is up to
                    // the parent spec.
                    ParentQuerySpec.PushWhereClause(RelationshipToParent.TableName, parentDimensionAttributeName, selection);
                }
            }
        }

        /// <summary>
        /// Special members are mapped to their parent-dimension equivalents by type; any other
        /// member is recreated on the parent attribute using only its code value, because the
        /// parent column stores codes.
        /// </summary>
        private Member CreateMember(Member member, ColumnAttributeDimension parentAttributeDimension)
        {
            if (member as NullMember != null)
            {
                return NullMember.Get(parentAttributeDimension);
            }
            if (member as EmptyStringMember != null)
            {
                return EmptyStringMember.Get(parentAttributeDimension);
            }
            if (member as AsteriskMember != null)
            {
                return AsteriskMember.Get(parentAttributeDimension);
            }
            return parentAttributeDimension.CreateNonDatabaseMember(member.CodeValue, member.CodeValue);
        }

        /// <summary>
        /// The relationship must have exactly one criterion and it must be ColumnsEqual; LeftColumn
        /// names the parent attribute and RightColumn the lookup attribute. Any other shape throws
        /// CatalogException.
        /// </summary>
        private void GetRelatedAttribute(out string parentDimensionAttributeName, out ColumnAttributeDimension parentAttributeDimension, out AttributeDimension lookupAttributeDimensionInRelationship)
        {
            if (RelationshipToParent.LinkCriteria.Count != 1)
            {
                throw new CatalogException("Relationship '" + RelationshipToParent.Name + "' has multiple link critera.  Only one ColumnsEqual criteria is supported for LookupDimensions at this time.");
            }
            ColumnsEqual criteria = RelationshipToParent.LinkCriteria.OfType<ColumnsEqual>().FirstOrDefault();
            if (criteria == null)
            {
                throw new CatalogException("Relationship '" + RelationshipToParent.Name + "' does not have a single ColumnsEqual critera.  Only one ColumnsEqual criteria is supported for LookupDimensions at this time.");
            }
            parentDimensionAttributeName = criteria.LeftColumn;
            // The cast throws InvalidCastException if the parent attribute is not a
            // ColumnAttributeDimension.
            parentAttributeDimension = (ColumnAttributeDimension)ParentQuerySpec.AttributeDimension(RelationshipToParent.TableName, parentDimensionAttributeName);
            if (parentAttributeDimension == null)
            {
                throw new CatalogException("Could not find the parent attribute dimension for the Lookup Dimension.  Relationship name: '" + RelationshipToParent?.Name + "', attempted attribute name: '" + parentDimensionAttributeName + "'");
            }
            lookupAttributeDimensionInRelationship = AttributeDimension(null, criteria.RightColumn);
            if (lookupAttributeDimensionInRelationship == null)
            {
                throw new CatalogException("Could not find the lookup attribute dimension for the relationship.  Relationship name: '" + RelationshipToParent?.Name + "', attempted attribute name: '" + criteria.RightColumn + "'");
            }
        }

        /// <summary>
        /// Returns the nearest (most direct) ancestor measure group from the passed in query specification.
        /// </summary>
        private static RelatableMeasureGroupQuerySpec FindAncestorMeasureGroupQuerySpec(IRelatableQuerySpec querySpec)
        {
            // Walks up parents recursively and stops at the first measure group, or returns null
            // at the root.
            if (querySpec.ParentQuerySpec == null)
            {
                return null;
            }
            if (querySpec.ParentQuerySpec is RelatableMeasureGroupQuerySpec measureGroupQuerySpec)
            {
                return measureGroupQuerySpec;
            }
            return FindAncestorMeasureGroupQuerySpec(querySpec.ParentQuerySpec);
        }
        #endregion
    }
}
