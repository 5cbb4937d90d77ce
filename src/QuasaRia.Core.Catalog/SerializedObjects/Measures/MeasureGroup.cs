using QuasaRia.Core.Catalog.NonSerializedObjects;
using QuasaRia.Core.Catalog.NonSerializedObjects.Attributes.MeasureGroups;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns.Unioned;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Standalone;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Relatable;
using QuasaRia.Core.Data.Entities;
using Humanizer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects.Measures
{
    /// <summary>
    /// A MeasureGroup contains a set of related <see cref="Measure"/>s.
    /// </summary>
    [XmlRoot(Namespace = CatalogXmlNavigator.XmlNamespace)]
    [System.Diagnostics.DebuggerDisplay("Name = {Name}, Caption = {Caption}")]
    public abstract class MeasureGroup : CatalogObject
    {
        /// <summary>
        /// The Name of the MeasureGroup.
        /// </summary>
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// The caption presented to users.
        /// </summary>
        [XmlAttribute(AttributeName = "caption")]
        public string Caption { get; set; }

        /// <summary>
        /// The Measures that are in this measure group.
        /// </summary>
        [XmlArray]
        public List<Measure> Measures { get; set; } = new List<Measure>();

        /// <summary>
        /// Gets the hash code for this measure group.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // The hash uses the lower-cased name so it agrees with Equals, which compares names
            // ignoring case. A null Name throws here.
            return Utilities.HashCodeGenerator.Generate(
                new[] { Name.ToLower() }, 1
                );
        }

        /// <summary>
        /// Determines if the measure group is the same as the passed one.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Exact type match is required, so a UnionedMeasureGroup never equals a
            // MultipleTableMeasureGroup of the same name.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            return Equals(obj as MeasureGroup);
        }

        /// <summary>
        /// Determines if the measure group is the same as the passed one.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(MeasureGroup other)
        {
            if (other == null)
            {
                return false;
            }

            // Only the name counts, ignoring case, so "Sales" and "SALES" are the same group even
            // with different measures.
            return Name.Equals(other.Name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Clones the measure group.
        /// </summary>
        /// <returns></returns>
        public virtual object Clone()
        {
            // This is a shallow copy, so the Measures list is shared until a subclass replaces it.
            return MemberwiseClone();
        }

        

        #region Column Sources

        /// <summary>
        /// Sets source columns for the measures.
        /// </summary>
        /// <param name="catalogProvider"></param>
        /// <param name="measures"></param>
        /// <param name="mergedColumns"></param>
        public virtual void SetSourceColumns(ICatalogProvider catalogProvider,
            IEnumerable<Measure> measures, 
            IEnumerable<MergedColumn> mergedColumns)
        {
        }

        #endregion





        #region Resetting

        /// <summary>
        /// Resets non persitables for the MeasureGroup.
        /// </summary>
        /// <param name="catalogProvider"></param>
        /// <param name="state"></param>
        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
            if (string.IsNullOrWhiteSpace(Caption))
            {
                // A missing caption is derived from the name, so "grossMargin" becomes "Gross
                // Margin". Name must not be null here.
                Caption = Name.Humanize(LetterCasing.Title);
            }
        }





        #endregion

        #region Attribute Discovery

        /// <summary>
        /// Discovers attributes from the measure group.
        /// </summary>
        /// <param name="catalogProvider"></param>
        /// <param name="cube"></param>
        /// <param name="parentDimension"></param>
        /// <returns></returns>
        internal abstract IEnumerable<MeasureGroupAttribute> DiscoverAttributes(
            ICatalogProvider catalogProvider, Cube cube,
            Dimension parentDimension);

        #endregion








        /// <summary>
        /// Gets the measure group for a source table.
        /// </summary>
        /// <param name="catalogTableName"></param>
        /// <returns></returns>
        internal abstract MeasureGroup MeasureGroupForMeasureSource(string catalogTableName);



        /// <summary>
        /// Adds dimensionality to the Measuregroup.
        /// </summary>
        /// <param name="dimensionLink"></param>
        internal abstract IEnumerable<string> AddDimensionLink(DimensionLink dimensionLink);







        /// <summary>
        /// Gets a table view based on its catalog name.
        /// </summary>
        /// <param name="catalogTableName"></param>
        /// <returns></returns>
        protected abstract Entity GetTableView(
            string catalogTableName);












        /// <summary>
        /// Protected, so only subclasses are built, such as those the XML serializer creates.
        /// </summary>
        protected MeasureGroup()
        {
        }
    }
}
