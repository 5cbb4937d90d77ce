/*
 * Looks up catalog objects for a cube through an ICatalogProvider. Each lookup first checks that
 * the cube exists through HasCube, which treats a null result from GetCube as a missing cube. A
 * missing cube makes each lookup return null. Measures are matched by name on the cube's measures
 * dimension. Attributes are resolved on either that measures dimension or a catalog dimension, and
 * a missing attribute throws.
 */
using System;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Catalog.NonSerializedObjects.Attributes;
using QuasaRia.Core.Catalog.SerializedObjects.Measures;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Members;
using System.Linq;

namespace QuasaRia.Core.Engine.Schema
{
    internal static class CatalogProviderExtensions
    {
        /// <summary>
        /// Attempts to get a <see cref="Measure"/> from a <see cref="ICatalogProvider"/>, using a
        /// specific <see cref="MeasureDimension"/> <paramref name="member"/> as a qualifier.
        /// </summary>
        public static Measure GetCatalogMeasure(this ICatalogProvider catalogProvider, string cubeUniqueName, Member member)
        {
            Contract.RequiresNotNullOrEmpty(cubeUniqueName, nameof(cubeUniqueName));
            Contract.RequiresNotNull(member, nameof(member));

            // Stays null when the cube is missing or no measure name matches.
            Measure result = null;

            if (catalogProvider.HasCube(cubeUniqueName))
            {
                var cube = catalogProvider.GetCube(cubeUniqueName);

                // The member's unique name is reduced by NameUtils.ToName. The result is then
                // compared with each measure's Name ignoring case, and the first match wins.
                string measureName = NameUtils.ToName(member.UniqueName);

                result = cube.MeasuresDimension.Members.FirstOrDefault(m => m.Name.Equals(measureName, StringComparison.OrdinalIgnoreCase));
            }

            return result;
        }

        /// <summary>
        /// Returns null when the cube is missing or no dimension is found. Throws CatalogException
        /// when the dimension exists but has no attribute with the given unique name.
        /// </summary>
        public static QuasaRia.Core.Catalog.NonSerializedObjects.Attributes.Attribute GetCatalogAttribute(this ICatalogProvider catalogProvider, string cubeUniqueName, ColumnAttributeDimension attribute)
        {
            Contract.RequiresNotNullOrEmpty(cubeUniqueName, nameof(cubeUniqueName));
            Contract.RequiresNotNull(attribute, nameof(attribute));

            Catalog.NonSerializedObjects.Attributes.Attribute result = null;

            if (catalogProvider.HasCube(cubeUniqueName))
            {
                Catalog.SerializedObjects.Dimensions.Dimension dimension = null;

                // Attributes of the measures dimension are resolved on the cube itself. Any other
                // attribute goes through the catalog's dimension named after the attribute's
                // parent dimension.
                if (attribute is MeasuresAttributeDimension)
                {
                    var cube = catalogProvider.GetCube(cubeUniqueName);
                    if (cube != null)
                    {
                        dimension = cube.MeasuresDimension;
                    }
                }
                else
                {
                    dimension = catalogProvider.Dimension(attribute.ParentDimension.Name);
                }

                // A missing dimension is not an error here: the method just returns null.
                if (dimension != null)
                {
                    result = dimension.Attribute(attribute.UniqueName);
                    if (result == null)
                    {
                        // Logs a warning before throwing, so the missing name also appears in the
                        // log.
                        IocContainer.Instance.Get<IOldLogger>().Warn<SchemaProvider>("Cannot find attribute in cube for: " + attribute.UniqueName + ".");
                        throw new CatalogException("Cannot find attribute in cube for: " + attribute.UniqueName);
                    }
                }
            }

            return result;
        }

        public static bool HasCube(this ICatalogProvider catalogProvider, string cubeUniqueName)
        {
            return catalogProvider.GetCube(cubeUniqueName) != null;
        }
    }
}
