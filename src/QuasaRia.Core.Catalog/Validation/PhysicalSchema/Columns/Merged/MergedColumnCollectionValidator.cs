/*
 * Validates a list of merged columns with one shared validator; &= keeps calling it after a
 * failure so every bad column reports, and an empty list passes.
 */
namespace QuasaRia.Core.Catalog.Validation.PhysicalSchema.Columns.Merged
{
    using System.Collections.Generic;
    using System.Xml.Linq;
    using QuasaRia.Core.Catalog.Validation.PhysicalSchema.Columns.Sources;

    public class MergedColumnCollectionValidator
    {
        internal bool Validate(CatalogXmlValidator catalogValidator, IEnumerable<XElement> mergedColumns)
        {
            bool isValid = true;
            var validator = new MergedColumnValidator();
            foreach (var element in mergedColumns)
            {
                isValid &= validator.Validate(catalogValidator, element);
            }

            return isValid;
        }
    }
}
