/*
 * Base validator for catalog elements identified by a name attribute. The instance Validate
 * requires a non-blank name and then checks the attributes a subclass lists in requiredAttributes.
 * It also stores the name in a protected field, which subclasses read after calling the base
 * method. The static ValidateNoDuplicateNames reports names that repeat, ignoring case, within a
 * set of sibling elements. Problems are added to the catalog validator as errors and reported
 * through a false return, and both methods start with null contract checks on their arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;

namespace QuasaRia.Core.Catalog.Validation.Helpers
{
    internal class NamedElementValidator
    {
        /// <summary>
        /// Subclasses replace this in their constructors. The empty default means only the name is
        /// required.
        /// </summary>
        protected IEnumerable<string> requiredAttributes = Enumerable.Empty<string>();
        /// <summary>
        /// This is overwritten on every Validate call, so it holds the last element validated.
        /// Subclasses read it right after the base call.
        /// </summary>
        protected string name;

        public virtual bool Validate(CatalogXmlValidator catalogValidator, XElement element)
        {
            Contract.RequiresNotNull(catalogValidator, nameof(catalogValidator));
            Contract.RequiresNotNull(element, nameof(element));

            bool result = true;

            name = element.Attribute("name")?.Value;

            // Required attributes are checked only when a name exists, so a nameless element
            // reports just the missing name.
            if (string.IsNullOrWhiteSpace(name))
            {
                catalogValidator.AddValidationMessage(QuasaRia.Core.Validation.ValidationLevel.Error, $"A {element.Name.LocalName} is missing its name.");
                result = false;
            }
            else
            {
                result = RequiredAttributesValidator.ValidateRequiredAttributes(requiredAttributes, element, catalogValidator, element.Name.LocalName, name) && result;
            }

            return result;
        }

        public static bool ValidateNoDuplicateNames(CatalogXmlValidator catalogValidator, IEnumerable<XElement> elementsWithNameAttribute)
        {
            Contract.RequiresNotNull(catalogValidator, nameof(catalogValidator));
            Contract.RequiresNotNull(elementsWithNameAttribute, nameof(elementsWithNameAttribute));

            bool result = true;
            // The element type for the message comes from the first element, so the set is
            // expected to hold one kind of element. An empty set gives null here but also produces
            // no duplicates.
            string elementType = elementsWithNameAttribute.FirstOrDefault()?.Name?.LocalName;

            // Blank or missing names are left out so that they are not reported as duplicates of
            // each other. The instance check reports those instead.
            IEnumerable<string> duplicateNames = elementsWithNameAttribute
                .Select(e => e.Attribute("name")?.Value)
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .FindDuplicates(StringComparison.OrdinalIgnoreCase);

            foreach (string name in duplicateNames)
            {
                catalogValidator.AddValidationMessage(QuasaRia.Core.Validation.ValidationLevel.Error, $"The {elementType} named '{name}' has been specified multiple times.");
                result = false;
            }

            return result;
        }
    }
}
