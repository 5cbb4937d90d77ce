/*
 * Decides whether dimension security applies to a cube by checking the security dimensions against
 * the cube's dimensions.
 */
#region

using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Dimensions;

#endregion

namespace QuasaRia.Core.Olap.DimensionSecurity
{
    public static class DimensionSecurityCalculator
    {
        public static bool UseDimensionSecurity(IEnumerable<Dimension> dimensionsInDimensionSecurity,
            IEnumerable<Dimension> cubeDimensions)
        {
            IEnumerable<Dimension> intersection = cubeDimensions.Intersect(dimensionsInDimensionSecurity);
            // Intersect keeps only cube dimensions that also appear in the security list, so the
            // check passes when no security dimension is missing from the cube; e.g. security
            // {A,B} against cube {B,C} intersects to {B} and gives false.
            return intersection.AreEquivalentRegardlessOfOrder(dimensionsInDimensionSecurity);
        }
    }
}
