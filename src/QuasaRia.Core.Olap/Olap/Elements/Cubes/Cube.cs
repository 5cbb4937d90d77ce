#region

using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Schema.Modules;

#endregion

namespace QuasaRia.Core.Olap.Elements.Cubes
{
    /// <summary>
    /// Holds cube metadata plus curated name lists for dimensions, attributes and measure groups.
    /// </summary>
    public class Cube
    {
        /// <summary>
        /// Internal key for the default dimension list, which AddCuratedDimensionList stores under
        /// an empty list name.
        /// </summary>
        private const string fcDimListName = "#fcDimensions";

        /// <summary>
        /// Maps a list name to its entries; the default list sits beside per-dimension attribute
        /// lists in the same dictionary.
        /// </summary>
        private readonly Dictionary<string, IEnumerable<string>> curatedDimensionLists = new();

        private readonly Dictionary<string, IEnumerable<string>> curatedMeasureLists = new();

        /// <summary>
        ///     Gets or sets the name.
        /// </summary>
        /// <value>
        ///     The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        ///     Gets or sets the caption.
        /// </summary>
        /// <value>
        ///     The caption.
        /// </value>
        public string Caption { get; set; }

        /// <summary>
        ///     Gets or sets the obsolete message.
        /// </summary>
        /// <value>
        ///     The obsolete message.
        /// </value>
        public string ObsoleteMessage { get; set; }

        public bool DisplayFieldExplorerOnReportOpen { get; set; } = true;

        /// <summary>
        ///     Gets or sets the variables.
        /// </summary>
        /// <value>
        ///     The variables.
        /// </value>
        public IEnumerable<SqlVariableDimension> Variables { set; get; } = Enumerable.Empty<SqlVariableDimension>();

        /// <summary>
        ///     Gets or sets the modules.
        /// </summary>
        /// <value>
        ///     The modules.
        /// </value>
        public IEnumerable<Module> Modules { get; set; } = Enumerable.Empty<Module>();

        /// <summary>
        ///     Adds the curated measure list.
        /// </summary>
        /// <param name="measureGroupName">Name of the measure group.</param>
        /// <param name="measureGroupList">The measure group list.</param>
        public void AddCuratedMeasuresForMeasureGroup(string measureGroupName, string measureGroupList)
        {
            Contract.RequiresNotNullOrEmpty(measureGroupName, nameof(measureGroupName));
            Contract.RequiresNotNull(measureGroupList, nameof(measureGroupList));

            // Whitespace is removed before splitting, so "A, B ,C" becomes A, B, C. An empty input
            // gives one empty entry, and adding the same group again replaces its list.
            curatedMeasureLists[measureGroupName] = measureGroupList.RemoveAllWhitespace().Split(',');
        }

        /// <summary>
        ///     Adds the curated dimension list.
        /// </summary>
        /// <param name="listName">The name of the dimension list (use empty string for the default dimension list).</param>
        /// <param name="dimensionOrAttributeList">The dimension or attribute list.</param>
        public void AddCuratedDimensionList(string listName, string dimensionOrAttributeList)
        {
            Contract.RequiresNotNull(listName, nameof(listName));
            Contract.RequiresNotNull(dimensionOrAttributeList, nameof(dimensionOrAttributeList));


            // An empty name maps to the internal default key, which GetCuratedDimensions reads
            // back.
            if (listName == string.Empty)
            {
                listName = fcDimListName;
            }

            // Re-adding a list name overwrites the earlier list instead of appending to it.
            curatedDimensionLists[listName] = dimensionOrAttributeList.RemoveAllWhitespace().Split(',');
        }

        /// <summary>
        ///     Gets the curated dimensions.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetCuratedDimensions()
        {
            // An empty sequence is returned, never null, when no default list was added.
            IEnumerable<string> returnValue = Enumerable.Empty<string>();
            if (curatedDimensionLists.Keys.Contains(fcDimListName))
            {
                returnValue = curatedDimensionLists[fcDimListName];
            }

            return returnValue;
        }

        public IEnumerable<string> GetCuratedAttributeDimensionNames()
        {
            // Names every stored list except the default one, which is taken to be a dimension
            // with curated attributes.
            return curatedDimensionLists.Keys.Where(s => s != fcDimListName);
        }

        /// <summary>
        ///     Gets the curated attributes for dimension.
        /// </summary>
        /// <param name="dimName">Name of the dim.</param>
        /// <returns></returns>
        public IEnumerable<string> GetCuratedAttributesForDimension(string dimName)
        {
            Contract.RequiresNotNullOrEmpty(dimName, nameof(dimName));

            // An unknown dimension yields an empty sequence, not null.
            IEnumerable<string> returnValue = Enumerable.Empty<string>();
            if (curatedDimensionLists.Keys.Contains(dimName))
            {
                returnValue = curatedDimensionLists[dimName];
            }

            return returnValue;
        }

        /// <summary>
        ///     Gets the curated measure group names.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetCuratedMeasureGroupNames() => curatedMeasureLists.Keys;

        /// <summary>
        ///     Gets the curated measures for measure group.
        /// </summary>
        /// <param name="measureGroupName">Name of the measure group.</param>
        /// <returns></returns>
        public IEnumerable<string> GetCuratedMeasuresForMeasureGroup(string measureGroupName)
        {
            Contract.RequiresNotNullOrEmpty(measureGroupName, nameof(measureGroupName));

            // An unknown group yields an empty sequence, not null.
            IEnumerable<string> returnValue = Enumerable.Empty<string>();
            if (curatedMeasureLists.Keys.Contains(measureGroupName))
            {
                returnValue = curatedMeasureLists[measureGroupName];
            }

            return returnValue;
        }
    }
}
