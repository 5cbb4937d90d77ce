using QuasaRia.Core.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace QuasaRia.Core.Olap.Reports.Formatting.Borders
{
    /// <summary>
    /// Represents collection of <see cref="BorderSegment"/> for detailed border configuration of each cell edge.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Border : ICloneable
    {
        [JsonProperty]
        private BorderSegment leftBorder = new BorderSegment();

        /// <summary>
        /// Gets the border settings for the left border of the cell.
        /// </summary>
        public BorderSegment LeftBorder
        {
            get
            {
                return leftBorder;
            }
        }

        [JsonProperty]
        private BorderSegment rightBorder = new BorderSegment();

        /// <summary>
        /// Gets the border settings for the right border of the cell.
        /// </summary>
        public BorderSegment RightBorder
        {
            get
            {
                return rightBorder;
            }
        }

        [JsonProperty]
        private BorderSegment topBorder = new BorderSegment();

        /// <summary>
        /// Gets the border settings for the top border of the cell.
        /// </summary>
        public BorderSegment TopBorder
        {
            get
            {
                return topBorder;
            }
        }

        [JsonProperty]
        private BorderSegment bottomBorder = new BorderSegment();

        /// <summary>
        /// Gets the border settings for the bottom border of the cell.
        /// </summary>
        public BorderSegment BottomBorder
        {
            get
            {
                return bottomBorder;
            }
        }

        [JsonProperty]
        private BorderSegment insideHorizontalBorder = new BorderSegment();

        /// <summary>
        /// Gets the border settings for the horizontal borders that
        /// demarkate on the inside of a range of cells.
        /// </summary>
        public BorderSegment InsideHorizontalBorder
        {
            get
            {
                return insideHorizontalBorder;
            }
        }

        [JsonProperty]
        private BorderSegment insideVerticalBorder = new BorderSegment();

        /// <summary>
        /// Gets the border settings for the vertical borders that
        /// demarkate on the inside of a range of cells.
        /// </summary>
        public BorderSegment InsideVerticalBorder
        {
            get
            {
                return insideVerticalBorder;
            }
        }

        /// <summary>
        /// Determines if any segment of the border has a visual border of any kind set.
        /// </summary>
        public bool HasBorder
        {
            get
            {
                // A segment counts as set when its line style is anything other than Inherit.
                // Weight and color are not considered here.
                return !leftBorder.IsInherited ||
                       !rightBorder.IsInherited ||
                       !topBorder.IsInherited ||
                       !bottomBorder.IsInherited ||
                       !insideHorizontalBorder.IsInherited ||
                       !insideVerticalBorder.IsInherited;
            }
        }

        /// <summary>
        /// Clears all of the border properties so no border will be displayed.
        /// </summary>
        public void Clear()
        {
            // After Clear, HasBorder is false, since every segment is back to Inherit.
            leftBorder.Clear();
            rightBorder.Clear();
            topBorder.Clear();
            bottomBorder.Clear();
            insideHorizontalBorder.Clear();
            insideVerticalBorder.Clear();
        }

        /// <inheritdoc />
        public object Clone()
        {
            // MemberwiseClone shares the segment objects, so each one is cloned to keep the copy
            // independent of this border.
            var result = (Border)MemberwiseClone();
            result.leftBorder = (BorderSegment)this.leftBorder.Clone();
            result.rightBorder = (BorderSegment)this.rightBorder.Clone();
            result.topBorder = (BorderSegment)this.topBorder.Clone();
            result.bottomBorder = (BorderSegment)this.bottomBorder.Clone();
            result.insideHorizontalBorder = (BorderSegment)this.insideHorizontalBorder.Clone();
            result.insideVerticalBorder = (BorderSegment)this.insideVerticalBorder.Clone();
            return result;
        }

        /// <summary>
        /// Updates all border settings where their current setting is inherited (<see cref="BorderLineStyle.Inherit"/>) with the settings
        /// from the supplied <see cref="Border"/>.
        /// <para>
        /// This allows to build up a set of border settings by processing one <see cref="Border"/> after the other.
        /// </para>
        /// </summary>
        /// <param name="border">The border to merge in.</param>
        public void Merge(Border border)
        {
            // This only fills gaps: settings already set here are kept. When merging several
            // borders, the first one merged takes priority over later ones. A null border throws.
            this.leftBorder.Merge(border.leftBorder);
            this.rightBorder.Merge(border.rightBorder);
            this.topBorder.Merge(border.topBorder);
            this.bottomBorder.Merge(border.bottomBorder);
            this.insideHorizontalBorder.Merge(border.insideHorizontalBorder);
            this.insideVerticalBorder.Merge(border.insideVerticalBorder);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // The exact type must match, so a subclass instance never equals a Border.
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            bool isEqual = true;

            Border other = (Border)obj;
            isEqual &= this.leftBorder.Equals(other.leftBorder);
            isEqual &= this.rightBorder.Equals(other.rightBorder);
            isEqual &= this.topBorder.Equals(other.topBorder);
            isEqual &= this.bottomBorder.Equals(other.bottomBorder);
            isEqual &= this.insideHorizontalBorder.Equals(other.insideHorizontalBorder);
            isEqual &= this.insideVerticalBorder.Equals(other.insideVerticalBorder);

            return isEqual;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // The hash uses the same six segments that Equals compares, which keeps equal borders
            // hashing equally.
            return HashCodeGenerator.Generate(new List<object>()
                                              {
                                                  leftBorder,
                                                  rightBorder,
                                                  topBorder,
                                                  bottomBorder,
                                                  insideHorizontalBorder,
                                                  insideVerticalBorder
                                              });
        }
    }
}
