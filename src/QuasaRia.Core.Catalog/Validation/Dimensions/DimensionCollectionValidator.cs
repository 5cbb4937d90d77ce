/*
 * Validates a set of dimension elements. The set is either the catalog's data dimensions taken
 * from the navigator, or the DataDimension children of one cube element. Both entry points feed
 * one private routine. It first checks that unique names, including the
 * dimensionUniqueNameOverride values on DimensionLinks, are not repeated when case is ignored. It
 * then sends each element to a validator chosen by its element name. Results are combined so every
 * element is validated whatever happened before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using QuasaRia.Core.Catalog.Validation.Dimensions.Lookups;
using QuasaRia.Core.Extensions;

namespace QuasaRia.Core.Catalog.Validation.Dimensions
{
    internal class DimensionCollectionValidator
    {
        public bool Validate(CatalogXmlValidator catalogValidator)
        {
            IEnumerable<XElement> dataDimensions = catalogValidator.CatalogNavigator.Dimensions.DataDimensions();
            return Validate(catalogValidator, dataDimensions);
        }

        public bool Validate(CatalogXmlValidator catalogValidator, XElement cubeElement)
        {
            // Only direct DataDimension children of the cube are collected, so other dimension
            // element types inside a cube are not part of this set.
            IEnumerable<XElement> dimensions = Dimensions(cubeElement);
            return Validate(catalogValidator, dimensions);
        }

        private bool Validate(CatalogXmlValidator catalogValidator, IEnumerable<XElement> dimensions)
        {
            bool result = true;

            // The duplicate check and the per-element checks both run, so name clashes and element
            // errors are reported together.
            result = ValidateUniqueNamesAreUnique(catalogValidator, dimensions) && result;

            // Per-element validation walks the dimensions passed
            // in.
            foreach (XElement element in dimensions)
            {
                result = GetValidator(element).Validate(catalogValidator, element) && result;
            }

            return result;
        }

        /// <summary>
        /// DataDimension and PlanningSubstituteDimension both use the DataDimensionValidator rules.
        /// An unrecognised element name throws instead of adding a validation message, which ends
        /// the whole validation. A new validator is created for each element because
        /// NamedElementValidator keeps the current element's name in a field.
        /// </summary>
        private DimensionValidator GetValidator(XElement dataDimensionElement)
        {
            var elementType = dataDimensionElement.Name.LocalName;

            if (elementType == CatalogXmlNavigator.ElementNames.DataDimension.LocalName 
                || elementType == CatalogXmlNavigator.ElementNames.PlanningSubstituteDimension.LocalName)
            {
                return new DataDimensionValidator();
            }

            if (elementType == "LookupDimension")
            {
                return new LookupDimensionValidator();
            }

            throw new NotImplementedException($"Unknown dimension type: '{elementType}'");
        }

        private IEnumerable<XElement> Dimensions(XElement cubeElement)
        {
            IEnumerable<XElement> dimensions = cubeElement.Elements(CatalogXmlNavigator.ElementNames.DataDimension);
            return dimensions ?? Enumerable.Empty<XElement>();
        }

        private bool ValidateUniqueNamesAreUnique(CatalogXmlValidator catalogValidator, IEnumerable<XElement> dataDimensions)
        {
            bool result = true;

            IEnumerable<string> uniqueNames = catalogValidator.CatalogNavigator.Dimensions.DataDimensionUniqueNamesIncludingOverrides(dataDimensions);

            // For example, a DataDimension named "Region" and a link override "region" count as a
            // clash, because the comparison ignores case.
            IEnumerable<string> duplicateUniqueNames = uniqueNames.FindDuplicates(StringComparison.OrdinalIgnoreCase);

            foreach (var uniqueName in duplicateUniqueNames)
            {
                catalogValidator.AddValidationMessage(QuasaRia.Core.Validation.ValidationLevel.Error, $"The unique name '{uniqueName}' has been used multiple times in the DataDimensions, either in the DataDimension's name attribute or in a DimensionLink's dimensionUniqueNameOverride attribute.");
                // Any one duplicate makes the whole collection fail, but the per-element
                // validation still runs.
                result = false;
            }

            return result;
        }
    }
}
