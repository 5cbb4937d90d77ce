/*
 * Checks every relationship element. Names are checked for duplicates first, and the
 * per-relationship checks run only when all names are unique. Each relationship is then checked
 * even after an earlier one fails.
 */
namespace QuasaRia.Core.Catalog.Validation.PhysicalSchema.Relationships
{
    using QuasaRia.Core.Catalog.Validation.Helpers;
    using Core.Contracts;

    internal class RelationshipCollectionValidator
    {
        public bool Validate(CatalogXmlValidator catalogValidator)
        {
            Contract.RequiresNotNull(catalogValidator, nameof(catalogValidator));

            bool isValid = true;
            var relationshipElements = catalogValidator.CatalogNavigator.Relationships.Relationships();


            // isValid is still true here, so this simply takes the result of the duplicate check.
            isValid = isValid && NamedElementValidator.ValidateNoDuplicateNames(catalogValidator, relationshipElements);
            if (isValid)
            {
                var validator = new RelationshipValidator();
                foreach (var relationshipElement in relationshipElements)
                {
                    isValid = validator.Validate(catalogValidator, relationshipElement) && isValid;
                }
            }

            return isValid;
        }
    }
}
