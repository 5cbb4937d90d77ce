/*
 * Validates one module: after the named-element checks, which here also require shortCode and
 * caption, each of its two optional color attributes must be a valid hex color when present.
 */
namespace QuasaRia.Core.Catalog.Validation.Modules
{
    using System.Xml.Linq;
    using QuasaRia.Core.Catalog.Validation.Helpers;
    using System.Text.RegularExpressions;
    using QuasaRia.Core.Validation;

    internal class ModuleValidator : NamedElementValidator
    {
        public ModuleValidator()
        {
            requiredAttributes = new string[] { "shortCode", "caption" };
        }

        public override bool Validate(CatalogXmlValidator catalogValidator, XElement element)
        {
            bool isValid = base.Validate(catalogValidator, element);

            // Color checks run only when the basic checks pass, and both run so that each bad
            // color is reported.
            if (isValid)
            {
                string moduleName = element.Attribute("name").Value;
                isValid = ValidateColorCode(catalogValidator, "backgroundColorHexCode", element, moduleName) && isValid;
                isValid = ValidateColorCode(catalogValidator, "textColorHexCode", element, moduleName) && isValid;
            }

            return isValid;
        }

        private bool ValidateColorCode(CatalogXmlValidator catalogValidator, string colorAttributeName, XElement element, string moduleName)
        {
            // A module without this color attribute takes the default color, so it passes.
            XAttribute colorAttribute = element.Attribute(colorAttributeName);
            if (colorAttribute == null)
            {
                return true;
            }

            string colorCode = colorAttribute.Value;
            string startMarker = "^";
            string leadingHashMark = "#";
            string nonCapturingGroupStart = "?:";
            string hexValue = "[0-9a-fA-F]";
            string threeLength = "{3}";
            string twoLength = "{1,2}";
            string endMarker = "$";
            // The pattern assembles to ^#(?:[0-9a-fA-F]{3}){1,2}$, a hash followed by three or six
            // hex digits.
            var regexString = startMarker + leadingHashMark + "(" + nonCapturingGroupStart + hexValue + threeLength + ")" + twoLength + endMarker;
            // For example '#0aF' and '#00FF99' match, while '#12345', with five digits, and
            // '00FF99', with no hash, fail; letters may be either case.
            var isValid = Regex.IsMatch(colorCode, regexString);

            if (!isValid)
            {
                // The message names the attribute and the module but not the rejected value.
                catalogValidator.AddValidationMessage(ValidationLevel.Error, "The color code for " + colorAttributeName + " in module " + moduleName + " is not a valid color code.");
            }

            return isValid;
        }
    }
}
