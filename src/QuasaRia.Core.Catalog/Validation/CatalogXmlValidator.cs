/*
 * Checks a catalog XML document by running a fixed series of section validators and gathering
 * their errors in one shared list. A caller builds it from raw XML or from an existing navigator,
 * calls Validate, and then reads HasValidationMessages and ValidationMessages. Each section
 * validator is handed this instance, reads elements through CatalogNavigator and reports problems
 * through AddValidationMessage or AddValidationError, so messages from every section collect in
 * the same list.
 */
namespace QuasaRia.Core.Catalog.Validation
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Core.Contracts;
    using PhysicalSchema;
    using PhysicalSchema.Columns.ExcludedColumns;
    using PhysicalSchema.Relationships;
    using PhysicalSchema.Tables;
    using Core.Validation;
    using Cubes;
    using Dimensions;
    using Measures;
    using Modules;
    using Core.Catalog.SerializedObjects.Dimensions.DimensionLinks;

    public class CatalogXmlValidator
    {
        /// <summary>
        /// Nothing ever clears this list, so calling Validate twice on one instance appends a
        /// second set of messages.
        /// </summary>
        private List<ValidationMessage> validationMessages = new List<ValidationMessage>();

        public CatalogXmlValidator(string catalogXml)
        {
            Contract.RequiresNotNullOrEmpty(catalogXml, nameof(catalogXml));
            // Schema validation is switched off for this navigator, so this path depends on the
            // checks that Validate runs.
            this.CatalogNavigator = new CatalogXmlNavigator(catalogXml, validateAgainstSchema: false);
        }

        public CatalogXmlValidator(CatalogXmlNavigator catalogNavigator)
        {
            Contract.RequiresNotNull(catalogNavigator, nameof(catalogNavigator));
            this.CatalogNavigator = catalogNavigator;
        }

        public bool HasValidationMessages => this.validationMessages.Any();
        public IEnumerable<ValidationMessage> ValidationMessages => this.validationMessages;
        public XElement TableCollectionElement { get; private set; }
        public CatalogXmlNavigator CatalogNavigator { get; private set; }

        public virtual bool Validate()
        {
            bool isValid = true;
            // A blank or missing catalog name ends validation at once, and no section validator
            // runs.
            if (string.IsNullOrWhiteSpace(this.CatalogNavigator.CatalogName))
            {
                this.AddValidationMessage(ValidationLevel.Error, "The catalog does not have a name attribute.");
                return false;
            }

            // Each call comes before `&& isValid`, so every section still runs and reports even
            // after an earlier one fails. The result is true only if all five pass.
            isValid = new PhysicalSchemaValidator().Validate(this) && isValid;
            isValid = new DimensionCollectionValidator().Validate(this) && isValid;
            isValid = new MeasureGroupCollectionValidator().Validate(this) && isValid;
            isValid = new CubeCollectionValidator().Validate(this) && isValid;
            isValid = new ModuleCollectionValidator().Validate(this) && isValid;

            return isValid;
        }

        public void AddValidationMessage(ValidationLevel level, string message)
        {
            AddValidationMessage(new ValidationMessage() { Level = level, Message = message });
        }

        public void AddValidationError(string message)
        {
            AddValidationMessage(ValidationLevel.Error, message);
        }

        /// <summary>
        /// The contract checks reject a message whose text is null or empty before it is stored.
        /// </summary>
        private void AddValidationMessage(ValidationMessage validationMessage)
        {
            Contract.RequiresNotNull(validationMessage, nameof(validationMessage));
            Contract.RequiresNotNullOrEmpty(validationMessage.Message, nameof(validationMessage.Message));
            this.validationMessages.Add(validationMessage);
        }
    }
}
