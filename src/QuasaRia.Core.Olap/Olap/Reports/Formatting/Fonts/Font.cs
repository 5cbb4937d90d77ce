/*
 * Font settings for report formatting, where a blank value or an Inherit marker means the setting
 * comes from elsewhere. Merge fills only those unset settings from another font, IsInherited
 * reports whether the face, size, color and style are all unset, and Equals and GetHashCode
 * compare all five fields. The color setter normalizes its input, and the size setter accepts only
 * positive values or null.
 */
using System;
using Newtonsoft.Json;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Utilities;

namespace QuasaRia.Core.Olap.Reports.Formatting.Fonts
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Font : ICloneable
    {
        /// <summary>
        /// Null, whitespace or "Inherit" in any letter case all count as unset in Merge and
        /// IsInherited.
        /// </summary>
        [JsonProperty]
        private String fontFace;
        [JsonProperty]
        private Int32? fontSize;
        [JsonProperty]
        private String fontColorArgb;
        [JsonProperty]
        private FontStyle fontStyle;
        [JsonProperty]
        private UnderlineType underlineType;

        public String FontFace
        {
            get
            {
                return fontFace;
            }
            set
            {
                fontFace = value;
            }
        }

        public Int32? FontSize
        {
            get
            {
                return fontSize;
            }
            set
            {
                if (value != null)
                {
                    // Zero and negative sizes fail the contract before the field changes.
                    Contract.Requires<ArgumentException>(value > 0, $"FontSize must be a positive number.");

                    fontSize = value;
                }
                else
                {
                    fontSize = null;
                }
            }
        }

        public String FontColorArgb
        {
            get
            {
                return fontColorArgb;
            }
            set
            {
                // Blank or whitespace input clears the color instead of being validated.
                if (String.IsNullOrWhiteSpace(value))
                {
                    fontColorArgb = null;
                    return;
                }

                Contract.Requires<ArgumentException>(ColorCodes.ValidateArgbColorCode(value), $"'{value}' is not a valid color code.  Valid example: '#FF0032AB'");

                // The color is stored upper-cased, so '#ff0032ab' and '#FF0032AB' end up equal
                // under Equals.
                fontColorArgb = value.ToUpper();
            }
        }

        public FontStyle FontStyle
        {
            get
            {
                return fontStyle;
            }
            set
            {
                fontStyle = value;
            }
        }

        public UnderlineType UnderlineType
        {
            get
            {
                return underlineType;
            }
            set
            {
                underlineType = value;
            }
        }

        public Object Clone()
        {
            return MemberwiseClone();
        }

        public void Merge(Font other)
        {
            Contract.RequiresNotNull(other, nameof(other));

            // Only settings that are still unset here are taken from other, so this font wins
            // wherever it has a value; for example, a null size merged with size 12 becomes 12,
            // while size 10 stays 10.
            if (String.IsNullOrWhiteSpace(fontFace) || fontFace.Equals("Inherit", StringComparison.OrdinalIgnoreCase))
            {
                fontFace = other.fontFace;
            }

            if (fontSize == null)
            {
                fontSize = other.fontSize;
            }

            if (String.IsNullOrWhiteSpace(fontColorArgb))
            {
                fontColorArgb = other.fontColorArgb;
            }

            if (fontStyle == FontStyle.Inherit)
            {
                fontStyle = other.fontStyle;
            }

            if (underlineType == UnderlineType.Inherit)
            {
                underlineType = other.UnderlineType;
            }
        }

        public override Int32 GetHashCode()
        {
            return HashCodeGenerator.Generate(new Object[] { fontFace, fontSize, fontColorArgb, fontStyle, underlineType }, 1);
        }

        public override Boolean Equals(Object other)
        {
            Font otherFont = other as Font;

            // Font face and color are compared with ordinal, case-sensitive string equality.
            if (otherFont != null &&
                fontFace == otherFont.fontFace &&
                fontSize == otherFont.fontSize &&
                fontColorArgb == otherFont.fontColorArgb &&
                fontStyle == otherFont.fontStyle &&
                underlineType == otherFont.underlineType)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public Boolean IsInherited()
        {
            // Underline type is not checked, so a font with only an underline set still counts as
            // inherited.
            return ((String.IsNullOrWhiteSpace(fontFace) ||
                    fontFace.Equals("Inherit", StringComparison.OrdinalIgnoreCase)) &&
                    (!fontSize.HasValue) &&
                    String.IsNullOrWhiteSpace(fontColorArgb) &&
                    fontStyle == FontStyle.Inherit);
        }
    }
}
