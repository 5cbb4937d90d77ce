/*
 * Holds visual settings (font, fill colour, alignments, data format and border) and serializes its
 * private fields through JSON opt-in. Merge layers two styles: values set here win, and unset ones
 * (blank fill, Inherit alignment, null data format) come from the other style. Font, data format
 * and border combine through their own Merge. Clone deep-copies those nested objects, so Merge
 * edits a copy rather than this instance.
 */
using System;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Reports.Formatting.Alignment;
using QuasaRia.Core.Olap.Reports.Formatting.Borders;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats;
using QuasaRia.Core.Olap.Reports.Formatting.Fonts;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Utilities;
using QuasaRia.Core.Validation;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Reports.Formatting
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class FormatStyle : ICloneable
    {
        /// <summary>
        /// Starts non-null and the setter rejects null, so Merge can call font.Merge without a
        /// check.
        /// </summary>
        [JsonProperty]
        private Font font = new Font();

        /// <summary>
        /// Null means unset, and Merge then takes the other style's fill.
        /// </summary>
        [JsonProperty]
        private string fillColorArgb;

        [JsonProperty]
        private HorizontalAlignment horizontalAlignment;

        [JsonProperty]
        private VerticalAlignment verticalAlignment;

        [JsonProperty]
        private DataFormat dataFormat;

        /// <summary>
        /// Follows the same non-null rule as font, which Merge's border.Merge call relies on.
        /// </summary>
        [JsonProperty]
        private Border border = new Border();

        public Font Font
        {
            get { return font; }
            set
            {
                Contract.RequiresNotNull(value, nameof(value));
                font = value;
            }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get { return horizontalAlignment; }
            set { horizontalAlignment = value; }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return verticalAlignment; }
            set { verticalAlignment = value; }
        }

        public string FillColorArgb
        {
            get { return fillColorArgb; }
            set
            {
                // Blank input clears the fill instead of failing validation.
                if (String.IsNullOrWhiteSpace(value))
                {
                    fillColorArgb = null;
                    return;
                }
                Contract.Requires<ArgumentException>(ColorCodes.ValidateArgbColorCode(value), $"'{value}' is not a valid color code.  Valid example: '#FF0032AB'");
                // Upper-casing stores '#ff0032ab' and '#FF0032AB' as the same text, which matters
                // because Equals compares fills with case-sensitive ==.
                fillColorArgb = value.ToUpper();
            }
        }

        public DataFormat DataFormat 
        {
            get { return dataFormat; }
            set { dataFormat = value; }
        }

        public Border Border
        {
            get { return border; }
            set
            {
                Contract.RequiresNotNull(value, nameof(value));
                border = value;
            }
        }
        
        public object Clone()
        {
            FormatStyle f = (FormatStyle)this.MemberwiseClone();
            // Swaps the references MemberwiseClone shared for independent copies. The
            // null-conditional covers a null dataFormat, which the DataFormat setter accepts.
            f.Font = (Font)font?.Clone();
            f.DataFormat = (DataFormat)dataFormat?.Clone();
            f.Border = (Border)border?.Clone();
            return f;
        }

        public FormatStyle Merge(FormatStyle other)
        {
            Contract.RequiresNotNull(other, nameof(other));
            FormatStyle f = (FormatStyle)this.Clone();

            if (String.IsNullOrWhiteSpace(this.fillColorArgb))
            {
                f.fillColorArgb = other.fillColorArgb;
            }

            // Inherit counts as unset, so the other style's alignment fills in; any other value
            // here wins.
            if (this.horizontalAlignment == HorizontalAlignment.Inherit)
            {
                f.horizontalAlignment = other.horizontalAlignment;
            }

            if (this.verticalAlignment == VerticalAlignment.Inherit)
            {
                f.verticalAlignment = other.verticalAlignment;
            }

            f.font.Merge(other.font);

            if (this.dataFormat == null)
            {
                // Cloned so the result does not share the other style's instance; if both are null
                // the result stays null.
                f.dataFormat = (DataFormat)other.dataFormat?.Clone();
            }
            else
            {
                // f.dataFormat is already this style's clone, so merging into it leaves this style
                // untouched.
                f.dataFormat.Merge(other.DataFormat);
            }
            
            f.border.Merge(other.border);
            return f;
        }

        public bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            // Makes no change and always returns true.
            return true;
        }

        public override bool Equals(object other)
        {
            FormatStyle that = other as FormatStyle;
            return that != null
                && this.fillColorArgb == that.fillColorArgb
                && this.horizontalAlignment == that.horizontalAlignment
                && this.verticalAlignment == that.verticalAlignment
                && Object.Equals(this.font, that.font)
                && Object.Equals(this.dataFormat, that.dataFormat)
                && Object.Equals(this.border, that.border);
        }

        public override int GetHashCode()
        {
            // Hashes the same six fields Equals compares, so equal styles get equal hash codes.
            return HashCodeGenerator.Generate(new object[] { this.fillColorArgb, this.horizontalAlignment, this.verticalAlignment, this.font, this.dataFormat, this.border }, 1);
        }
    }
}
