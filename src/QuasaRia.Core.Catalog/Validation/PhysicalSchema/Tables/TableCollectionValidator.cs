/*
 * Checks each element under the tables section, choosing a validator by element name: Table, View
 * or LookupTable. ApiEntity elements are skipped, and any other name throws. Names are then
 * checked for duplicates across all of these elements.
 */
namespace QuasaRia.Core.Catalog.Validation.PhysicalSchema.Tables
{
    using System;
    using Core.Contracts;
    using Helpers;

    internal class TableCollectionValidator
    {
        private const string NameAttribute = "name";

        public bool Validate(CatalogXmlValidator catalogValidator)
        {
            Contract.RequiresNotNull(catalogValidator, nameof(catalogValidator));

            bool isValid = true;

            var tableElements = catalogValidator.CatalogNavigator.Tables.Tables();
            foreach (var tableElement in tableElements)
            {
                var elementTypeName = tableElement.Name.LocalName;
                if (elementTypeName == "Table")
                {
                    // Because isValid comes first in `&&`, once any table fails, the later Table,
                    // View and LookupTable elements are not validated at all.
                    isValid = isValid && new TableValidator().Validate(catalogValidator, tableElement);
                }
                else if (elementTypeName == "View")
                {
                    isValid = isValid && new ViewValidator().Validate(catalogValidator, tableElement);
                }
                else if (elementTypeName == "LookupTable")
                {
                    isValid = isValid && new LookupTableValidator().Validate(catalogValidator, tableElement);
                }
                else if (elementTypeName == "ApiEntity")
                {
                    continue;
                }
                else
                {
                    throw new NotImplementedException($"Unknown type: {elementTypeName}");
                }
            }

            // The call comes before `&& isValid`, so the duplicate check always runs. It also
            // covers the ApiEntity elements skipped above.
            isValid = NamedElementValidator.ValidateNoDuplicateNames(catalogValidator, tableElements) && isValid;

            return isValid;
        }
    }
}
