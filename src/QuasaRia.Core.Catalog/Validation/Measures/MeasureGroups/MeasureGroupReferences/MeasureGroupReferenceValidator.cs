/*
 * Checks that a measure-group reference element names one of the supplied measure group names. It
 * reads the name from the element's name attribute, adds an error to the catalog validator when
 * there is no match, and returns the result so callers can combine it with other checks.
 */
namespace QuasaRia.Core.Catalog.Validation.Measures.MeasureGroups.MeasureGroupReferences
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using QuasaRia.Core.Catalog.Validation.Helpers;
    using QuasaRia.Core.Contracts;
    using QuasaRia.Core.Validation;

    internal class MeasureGroupReferenceValidator : NamedElementValidator
    {
        /// <summary>
        /// The Contains check here is case-sensitive, unlike the duplicate check in the collection
        /// validator.
        /// </summary>
        public bool Validate(CatalogXmlValidator catalogValidator, XElement measureGroupReferenceElement, XElement parentElement, IEnumerable<string> availableMeasureGroupNames)
        {
            Contract.RequiresNotNull(measureGroupReferenceElement, "measureGroupReferenceElement");
            bool isValid = true;
            string name = measureGroupReferenceElement.NameAttributeValue();

            isValid = availableMeasureGroupNames.Contains(name);
            if (!isValid)
            {
                catalogValidator.AddValidationMessage(ValidationLevel.Error, "A " + parentElement.Name.LocalName + " has a " + measureGroupReferenceElement.Name.LocalName + " which references a measure group which does not exist.  Attempted value: '" + name + "'.");
            }

            return isValid;
        }

        private XElement MeasureGroupByName(string measureGroupName, IEnumerable<XElement> measureGroupCollection)
        {
            // This lookup ignores case, unlike Validate, so "Sales" matches a group named "sales".
            // It returns null when no group has that name.
            return measureGroupCollection.FirstOrDefault(mg => measureGroupName.Equals(mg.NameAttributeValue(), System.StringComparison.OrdinalIgnoreCase));
        }
    }
}
