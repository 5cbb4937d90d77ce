/*
 * Abstract base for measure groups that derive straight from MeasureGroup rather than
 * RelatableMeasureGroup. It adds no members, so each subclass implements the abstract discovery,
 * lookup and dimension-link methods itself.
 */
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns.Unioned;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Relationships;
using QuasaRia.Core.Catalog.NonSerializedObjects.Attributes.MeasureGroups;
using QuasaRia.Core.Catalog.NonSerializedObjects;
using QuasaRia.Core.Data.Entities;

namespace QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Standalone
{
    /// <summary>
    /// A Standalone measure group.
    /// </summary>
    public abstract class StandaloneMeasureGroup : MeasureGroup
    {
        /// <summary>
        /// Being protected, this constructor can only be called by subclasses.
        /// </summary>
        protected StandaloneMeasureGroup()
        {
        }
    }
}
