using QuasaRia.Core.Catalog.NonSerializedObjects;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Collections;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups
{
    /// <summary>
    /// Used to reset the non-persistables of a <see cref="MeasureGroup"/>.
    /// </summary>
    internal class MeasureGroupResetNonPersistablesArgs
    {
        /// <summary>
        /// The cube we're working in.
        /// </summary>
        public Cube Cube { get; set; }

        
        /// <summary>
        /// The dimensions (full definitions) contained within the cube.
        /// </summary>
        public IEnumerable<Dimension> CubeDimensions { get { return cubeDimensions; } }

        /// <summary>
        /// Through UniqueList, adding a dimension that is already present does not duplicate it in
        /// CubeDimensions.
        /// </summary>
        private UniqueList<Dimension> cubeDimensions = new UniqueList<Dimension>();
        

        /// <summary>
        /// The measures dimension in the cube. This will be used for the cube properties.
        /// </summary>
        public MeasuresDimension MeasuresDimension { get; set; }


        /// <summary>
        /// Table names that are associated with the cube.
        /// </summary>
        public UniqueList<string> TableNames { get; } = new UniqueList<string>();

        /// <summary>
        /// Dimensions that override, by name, the dimensions added to the cube.
        /// </summary>
        public List<Dimension> DimensionOverrides { get; set; }





        /// <summary>
        /// Takes a dimension and determines if it's overridden at the cube level. If it is, the
        /// overriden dimension is added to the cube. If not, the original dimension is added.
        /// Returns the resolved dimension.
        /// </summary>
        /// <param name="dimension"></param>
        /// <returns></returns>
        public Dimension AddDimension(Dimension dimension)
        {
            Contract.RequiresNotNull(dimension, nameof(dimension));

            var resolvedDimension = dimension;
            // Overrides are matched by exact, case-sensitive name. When several share a name, the
            // first one wins.
            var overriden = DimensionOverrides?.FirstOrDefault(d => d.Name == dimension.Name);
            if (overriden == null)
            {
                // With no override, or when DimensionOverrides is null, the dimension passed in is
                // the one stored and returned.
                cubeDimensions.Add(dimension);
            }
            else
            {
                cubeDimensions.Add(overriden);
                // Callers must use the returned dimension, not their argument, or they keep
                // working with the replaced definition.
                resolvedDimension = overriden;
            }

            return resolvedDimension;
        }
    }
}
