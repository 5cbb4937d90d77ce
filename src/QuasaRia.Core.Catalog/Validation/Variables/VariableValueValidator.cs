/*
 * A variable value gets the base named-element checks, with caption set as its only required
 * attribute.
 */
namespace QuasaRia.Core.Catalog.Validation.Variables
{
    using Helpers;

    internal class VariableValueValidator : NamedElementValidator
    {
        public VariableValueValidator()
        {
            this.requiredAttributes = new string[]
            {
                "caption"
            };
        }
    }
}
