/*
 * Validates one cube element. The base check requires a non-blank name and a non-blank caption.
 * Only when both are present are the cube's module references, variables, dimensions, measure
 * groups and query groups handed in that order to their collection validators. Each of these runs
 * even if an earlier one failed, so every problem in the cube is reported in a single pass.
 */
using System.Xml.Linq;
using QuasaRia.Core.Catalog.Validation.Dimensions;
using QuasaRia.Core.Catalog.Validation.Helpers;
using QuasaRia.Core.Catalog.Validation.Measures;
using QuasaRia.Core.Catalog.Validation.Modules;
using QuasaRia.Core.Catalog.Validation.Queries;
using QuasaRia.Core.Catalog.Validation.Variables;

namespace QuasaRia.Core.Catalog.Validation.Cubes
{
    internal class CubeValidator : NamedElementValidator
    {
        public CubeValidator()
        {
            // The caption requirement is added to the name check that NamedElementValidator always
            // performs.
            requiredAttributes = new string[] { "caption" };
        }

        public override bool Validate(CatalogXmlValidator catalogValidator, XElement cubeElement)
        {
            bool result = base.Validate(catalogValidator, cubeElement);

            if (result)
            {
                string cubeName = cubeElement.Attribute("name").Value;

                // Each stage is placed before && result, so a failing stage does not stop the
                // stages after it.
                result = new ModuleReferenceValidator().Validate(catalogValidator, cubeElement) && result;

                result = new VariableCollectionValidator().Validate(catalogValidator, cubeElement) && result;

                result = new DimensionCollectionValidator().Validate(catalogValidator, cubeElement) && result;

                result = new MeasureGroupCollectionValidator().Validate(catalogValidator, cubeElement) && result;

                result = new QueryGroupCollectionValidator().Validate(catalogValidator, cubeElement) && result;
            }
            else
            {
                catalogValidator.AddValidationMessage(QuasaRia.Core.Validation.ValidationLevel.Error, "A cube is missing its name.");
            }

            return result;
        }
    }
}
