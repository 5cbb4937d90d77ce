/*
 * Checks a View element with the base named-element checks and an empty list of required
 * attributes. Only if those pass are its SQL expressions checked; they must exist and have
 * distinct dialects.
 */
namespace QuasaRia.Core.Catalog.Validation.PhysicalSchema.Tables
{
    using Sql;
    using System.Linq;
    using System.Xml.Linq;
    using Helpers;

    internal class ViewValidator : NamedElementValidator
    {
        public ViewValidator()
        {
            this.requiredAttributes = Enumerable.Empty<string>();
        }

        public override bool Validate(CatalogXmlValidator catalogValidator, XElement viewElement)
        {
            bool isValid = base.Validate(catalogValidator, viewElement);

            if (isValid)
            {
                isValid = new SqlClauseCollectionValidator().Validate(catalogValidator, viewElement);
            }

            return isValid;
        }
    }
}
