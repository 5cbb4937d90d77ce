/*
 * Validates every measure inside one measure group: first that no two measures share a name, then
 * each measure through its own validator, which also receives the group element for its messages.
 */
namespace QuasaRia.Core.Catalog.Validation.Measures
{
    using System.Xml.Linq;
    using QuasaRia.Core.Catalog.Validation.Helpers;
    using QuasaRia.Core.Catalog.Validation.PhysicalSchema.Columns.Sources;
    using QuasaRia.Core.Contracts;

    internal class MeasureCollectionValidator
    {
        public bool Validate(CatalogXmlValidator catalogValidator, XElement measureGroupElement)
        {
            Contract.RequiresNotNull(catalogValidator, nameof(catalogValidator));
            Contract.RequiresNotNull(measureGroupElement, nameof(measureGroupElement));
            var measures = catalogValidator.CatalogNavigator.MeasureGroups.Measures(measureGroupElement);
            bool isValid = true;
            isValid = isValid && NamedElementValidator.ValidateNoDuplicateNames(catalogValidator, measures);
            foreach (XElement measureElement in measures)
            {
                // Placing the call before '&& isValid' makes every measure run and report its
                // errors even after an earlier one failed.
                isValid = new MeasureValidator().Validate(catalogValidator, measureElement, measureGroupElement) && isValid;
            }

            return isValid;
        }
    }
}
