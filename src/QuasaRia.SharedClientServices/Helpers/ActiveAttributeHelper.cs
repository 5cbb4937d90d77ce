/*
 * Decides whether to offer an include-inactive-members option: only for data dimensions that have
 * an active attribute.
 */
using QuasaRia.Core.Olap.Elements.Dimensions;

namespace QuasaRia.SharedClientServices.Helpers
{
    public static class ActiveAttributeHelper
    {
        public static bool ShowIncludeInactiveMembersOption(Dimension dimension)
        {
            return dimension is DataDimension dataDimension && dataDimension.HasActiveAttribute;
        }
    }
}
