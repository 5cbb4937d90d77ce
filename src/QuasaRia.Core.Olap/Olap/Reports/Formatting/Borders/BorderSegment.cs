using QuasaRia.Core.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace QuasaRia.Core.Olap.Reports.Formatting.Borders
{
    /// <summary>
    /// Represents all the settings that can be set on a border segment.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class BorderSegment : ICloneable
    {
        #region Properties

        [JsonProperty]
        private BorderLineStyle lineStyle;

        /// <summary>
        /// Gets or sets the single-line style for a border segment.
        /// </summary>
        public BorderLineStyle LineStyle
        {
            get { return lineStyle; }
            set { lineStyle = value; }
        }

        [JsonProperty]
        private BorderLineWeight lineWeight;

        /// <summary>
        /// Gets or sets the weight or width for a border segment.
        /// </summary>
        public BorderLineWeight LineWeight
        {
            get { return lineWeight; }
            set { lineWeight = value; }
        }

        [JsonProperty]
        private string borderColorArgb;

        /// <summary>
        /// Gets or sets the border color property represented by the ARGB value assigned to the BorderColorArgb property.
        /// </summary>
        public string BorderColorArgb
        {
            get { return borderColorArgb; }
            set { borderColorArgb = value; }
        }

        /// <summary>
        /// Determines if the border segment has been set to inherit their
        /// border style from other border segments.
        /// </summary>
        public bool IsInherited
        {
            // Only the line style decides inheritance. A segment with a weight or color but an
            // Inherit style still counts as inherited.
            get { return LineStyle == BorderLineStyle.Inherit; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Clears all of the border properties.
        /// </summary>
        public void Clear()
        {
            // Null color, together with Inherit weight and style, is the state that Merge treats
            // as unset.
            BorderColorArgb = null;
            LineWeight = BorderLineWeight.Inherit;
            LineStyle = BorderLineStyle.Inherit;
        }

        #endregion

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            bool isEqual = true;

            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            BorderSegment other = obj as BorderSegment;
            // The color is compared as an ordinal string, so the same color written in different
            // letter case counts as different.
            isEqual = (this.lineStyle == other.lineStyle) && isEqual;
            isEqual = (this.lineWeight == other.lineWeight) && isEqual;
            isEqual = (this.borderColorArgb == other.borderColorArgb) && isEqual;


            return isEqual;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return HashCodeGenerator.Generate(new List<object>()
                                              {
                                                  lineStyle,
                                                  lineWeight,
                                                  borderColorArgb
                                              });
        }

        /// <inheritdoc />
        public object Clone()
        {
            // A shallow copy is enough because every field is an enum or an immutable string.
            return MemberwiseClone();
        }

        /// <summary>
        /// Updates the current <see cref="BorderSegment"/> border style settings where their current setting is inherited (<see cref="BorderLineStyle.Inherit"/>) with the settings
        /// from the supplied <see cref="BorderSegment"/>.
        /// <para>
        /// This allows to build up a set of border settings by processing one <see cref="Border"/> after the other.
        /// </para>
        /// </summary>
        /// <param name="other">The segment to merge in.</param>
        public void Merge(BorderSegment other)
        {
            // Each field is merged on its own, so a segment can keep its style and take its weight
            // and color from other.
            if (lineStyle == BorderLineStyle.Inherit)
            {
                lineStyle = other.lineStyle;
            }

            if (lineWeight == BorderLineWeight.Inherit)
            {
                lineWeight = other.lineWeight;
            }

            // An empty or whitespace color counts as unset, just like null.
            if (string.IsNullOrWhiteSpace(borderColorArgb))
            {
                borderColorArgb = other.borderColorArgb;
            }
        }
    }
}
