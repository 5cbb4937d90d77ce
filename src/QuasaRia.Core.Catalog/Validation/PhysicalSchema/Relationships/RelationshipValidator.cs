/*
 * Checks one relationship element in stages, each running only if the previous stage passed. First
 * come the named-element checks with table, foreignTable and joinType required, then that both
 * named tables exist, then that the element has link criteria.
 */
namespace QuasaRia.Core.Catalog.Validation.PhysicalSchema.Relationships
{
    using Extensions;
    using Helpers;
    using Catalog.SerializedObjects.Dimensions.DimensionLinks;
    using Core.Contracts;
    using Core.Validation;
    using System.Xml.Linq;

    internal class RelationshipValidator : NamedElementValidator
    {
        protected const string TableNameAttribute = "table";
        protected const string ForeignTableNameAttribute = "foreignTable";
        protected const string JoinTypeAttribute = "joinType";

        public RelationshipValidator()
        {
            this.requiredAttributes = new string[]
            {
                TableNameAttribute,
                ForeignTableNameAttribute,
                JoinTypeAttribute
            };
        }

        public override bool Validate(CatalogXmlValidator catalogValidator, XElement relationshipElement)
        {
            bool isValid = base.Validate(catalogValidator, relationshipElement);

            if (isValid)
            {
                // Both table checks run even when the first fails, so a relationship naming two
                // missing tables gets both reported.
                isValid = TableExistsValidator.VerifyTableExists(catalogValidator, relationshipElement, TableNameAttribute, this.name) && isValid;
                isValid = TableExistsValidator.VerifyTableExists(catalogValidator, relationshipElement, ForeignTableNameAttribute, this.name) && isValid;

                if (isValid)
                {
                    // This is the final stage, so its result alone becomes the outcome once the
                    // earlier stages have passed.
                    isValid = catalogValidator.CatalogNavigator.Relationships.HasLinkCriteria(relationshipElement);
                    if (!isValid)
                    {
                        catalogValidator.AddValidationMessage(ValidationLevel.Error, $"The Relationship named '{this.name}' does not have any LinkCriteria.");
                    }
                }
            }

            return isValid;
        }
    }
}
