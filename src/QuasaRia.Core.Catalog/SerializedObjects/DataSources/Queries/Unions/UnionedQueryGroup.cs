/*
 * Resolves the measure groups of a union: one unioned group plus, for each query, its measure
 * group and an optional foreign measure group, all taken from the cube in the reset args. Only the
 * unioned group is added to MeasureGroups; the query groups are looked up, checked and reset but
 * not kept. The inherited MeasureGroupReferences list is not resolved, because the base reset is
 * not called. UnionQuery carries each query's names and its filter criteria from XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using QuasaRia.Core.Catalog.SerializedObjects.Measures;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups;
using QuasaRia.Core.Contracts;

namespace QuasaRia.Core.Catalog.SerializedObjects.DataSources.Queries.Unions
{
    [XmlRoot(Namespace = CatalogXmlNavigator.XmlNamespace)]
    public class UnionedQueryGroup : QueryGroup
    {
        [XmlAttribute(AttributeName = "unionedMeasureGroup")]
        public string UnionedMeasureGroupName { get; set; }

        /// <summary>
        /// With no XmlArrayItem attribute, each entry is read and written under the element name
        /// UnionQuery.
        /// </summary>
        [XmlArray]
        public List<UnionQuery> Queries { get; set; } = new List<UnionQuery>();

        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
            // The state must be MeasureGroupResetNonPersistablesArgs, or the cast throws
            // InvalidCastException.
            MeasureGroupResetNonPersistablesArgs args = (MeasureGroupResetNonPersistablesArgs)state;
            Cube cube = args.Cube;

            //UnionedQueryGroup measure group
            var unionedMeasureGroup = LoadMeasureGroup(UnionedMeasureGroupName, catalogProvider, args);
            this.MeasureGroups.Add(unionedMeasureGroup);

            //Query measure groups
            foreach (var q in Queries)
            {
                LoadMeasureGroup(q.MeasureGroup, catalogProvider, args);

                // A blank foreign name means the query has no foreign group, so no lookup is made
                // for it.
                if (!string.IsNullOrWhiteSpace(q.ForeignMeasureGroup))
                {
                    LoadMeasureGroup(q.ForeignMeasureGroup, catalogProvider, args);
                }
            }
        }

        /// <summary>
        /// Returns a group already in MeasureGroups when the name matches exactly, case-sensitive
        /// unlike MeasureGroup(string). Otherwise it fetches the group from the cube, throws
        /// InvalidOperationException if it is missing, and resets it with the args. The caller
        /// decides whether to add the result.
        /// </summary>
        private MeasureGroup LoadMeasureGroup(string measureGroupName, ICatalogProvider catalogProvider, MeasureGroupResetNonPersistablesArgs args)
        {
            Contract.RequiresNotNullOrEmpty(measureGroupName, nameof(measureGroupName));

            // For query names this finds a match only among groups already added, such as the
            // unioned group.
            MeasureGroup result = MeasureGroups.FirstOrDefault(mg => mg.Name == measureGroupName);
            if (result == null)
            {
                Cube cube = args.Cube;
                result = catalogProvider.MeasureGroup(cube, measureGroupName);
                this.ValidateMeasureGroupExists(result, measureGroupName, cube.Name);
                result.ResetNonPersistables(catalogProvider, args);
            }

            return result;
        }
    }

    [XmlRoot(Namespace = CatalogXmlNavigator.XmlNamespace)]
    public class UnionQuery
    {
        /// <summary>
        /// Passed to LoadMeasureGroup on every reset, so it must name a group that exists in the
        /// cube.
        /// </summary>
        [XmlAttribute(AttributeName = "measureGroup")]
        public string MeasureGroup { get; set; }

        [XmlAttribute(AttributeName = "foreignMeasureGroup")]
        public string ForeignMeasureGroup { get; set; }

        [XmlAttribute(AttributeName = "relationship")]
        public string RelationshipName { get; set; }

        /// <summary>
        /// Uses the same criteria types as Relationship, except that BetweenColumns is read from a
        /// BetweenForeignColumns element.
        /// </summary>
        [XmlArray]
        [XmlArrayItem(ElementName = "ColumnsEqual", Type = typeof(QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.ColumnsEqual))]
        [XmlArrayItem(ElementName = "ColumnsNotEqual", Type = typeof(QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.ColumnsNotEqual))]
        [XmlArrayItem(ElementName = "ColumnValue", Type = typeof(QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.ColumnValue))]
        [XmlArrayItem(ElementName = "ColumnValueNotEqualTo", Type = typeof(QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.ColumnValueNotEqualTo))]
        [XmlArrayItem(ElementName = "ColumnValueEqualToParameter", Type = typeof(QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.ColumnValueEqualToParameter))]
        [XmlArrayItem(ElementName = "ColumnValueNotEqualToParameter", Type = typeof(QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.ColumnValueNotEqualToParameter))]
        [XmlArrayItem(ElementName = "BetweenForeignColumns", Type = typeof(QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Between.BetweenColumns))]
        [XmlArrayItem(ElementName = "IsNull", Type = typeof(QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.Nulls.IsNull))]
        [XmlArrayItem(ElementName = "IsNotNull", Type = typeof(QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.Nulls.IsNotNull))]
        [XmlArrayItem(ElementName = "IsBlank", Type = typeof(QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.Blanks.IsBlank))]
        [XmlArrayItem(ElementName = "IsNotBlank", Type = typeof(QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.Blanks.IsNotBlank))]
        public List<QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.LinkCriteria> FilterCriteria { get; set; } = new List<QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.LinkCriteria>();
    }
}
