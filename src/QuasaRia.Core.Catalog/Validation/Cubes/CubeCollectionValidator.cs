/*
 * Validates every cube element in the catalog. It first checks that no two cubes share a name,
 * ignoring case, and only if that passes does it run one CubeValidator over each cube. Results are
 * combined so that every cube is still checked and reports its own messages after an earlier cube
 * fails.
 */
using System.Xml.Linq;
using QuasaRia.Core.Catalog.Validation.Dimensions;
using QuasaRia.Core.Catalog.Validation.Measures;
using QuasaRia.Core.Catalog.Validation.Modules;
using QuasaRia.Core.Catalog.Validation.Queries;
using QuasaRia.Core.Catalog.Validation.Variables;
using QuasaRia.Core.Contracts;
using static QuasaRia.Core.Catalog.Validation.Helpers.NamedElementValidator;

namespace QuasaRia.Core.Catalog.Validation.Cubes
{
    internal class CubeCollectionValidator
    {
        public bool Validate(CatalogXmlValidator catalogValidator)
        {
            Contract.RequiresNotNull(catalogValidator, nameof(catalogValidator));

            bool result = true;

            var cubeElements = catalogValidator.CatalogNavigator.Cubes.Cubes();

            result = ValidateNoDuplicateNames(catalogValidator, cubeElements) && result;

            if (result)
            {
                CubeValidator cubeValidator = new CubeValidator();

                foreach (XElement cubeElement in cubeElements)
                {
                    // The validator call sits to the left of && so it runs for every cube, even
                    // once result is already false.
                    result = cubeValidator.Validate(catalogValidator, cubeElement) && result;
                }
            }

            return result;
        }
    }
}
