/*
 * Base for query groups that name measure groups in XML and resolve them to measure group objects
 * during reset. The reset state must be MeasureGroupResetNonPersistablesArgs. Each reference is
 * looked up in that args' cube, rejected with InvalidOperationException if missing, reset with the
 * same args and appended to MeasureGroups, which MeasureGroup(string) then searches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using QuasaRia.Core.Catalog.SerializedObjects.Measures;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups;
using QuasaRia.Core.Contracts;

namespace QuasaRia.Core.Catalog.SerializedObjects.DataSources.Queries
{
    [XmlRoot(Namespace = CatalogXmlNavigator.XmlNamespace)]
    public abstract class QueryGroup : CatalogObject
    {
        [XmlArray(ElementName = "MeasureGroups")]
        [XmlArrayItem("MeasureGroup", typeof(MeasureGroupReference))]
        public List<MeasureGroupReference> MeasureGroupReferences { get; set; } = new List<MeasureGroupReference>();

        /// <summary>
        /// Filled only by resets; the list is appended to, not cleared.
        /// </summary>
        [XmlIgnore]
        public List<MeasureGroup> MeasureGroups { get; private set; } = new List<MeasureGroup>();

        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
            // A state of any other type throws InvalidCastException here.
            MeasureGroupResetNonPersistablesArgs args = (MeasureGroupResetNonPersistablesArgs)state;

            foreach (MeasureGroupReference reference in this.MeasureGroupReferences)
            {
                MeasureGroup measureGroup = catalogProvider.MeasureGroup(args.Cube, reference.MeasureGroupName);

                // Validate that the measure group exists
                this.ValidateMeasureGroupExists(measureGroup, reference.MeasureGroupName, args.Cube.Name);

                measureGroup.ResetNonPersistables(catalogProvider, args);

                this.MeasureGroups.Add(measureGroup);
            }
        }

        public MeasureGroup MeasureGroup(string measureGroupName)
        {
            Contract.RequiresNotNullOrEmpty(measureGroupName, nameof(measureGroupName));
            // Matches names while ignoring case, and returns null when no resolved group has that
            // name.
            return MeasureGroups.FirstOrDefault(mg => mg.Name.Equals(measureGroupName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Shared with derived groups, so every missing reference reports both the cube and the
        /// unresolved name.
        /// </summary>
        protected void ValidateMeasureGroupExists(MeasureGroup measureGroup, string measureGroupReferenceValue, string cubeName)
        {
            if (measureGroup == null)
            {
                throw new InvalidOperationException(
                    $"A query group in cube '{cubeName}' references a measure group named '{measureGroupReferenceValue}' which does not exist.");
            }
        }
    }
}
