#region

using Newtonsoft.Json;

#endregion

namespace QuasaRia.Core.Olap.Elements.Dimensions.Attributes
{
    /// <summary>
    ///     Contains Measure attribute details and methods
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class MeasuresAttributeDimension : ColumnAttributeDimension
    {
        /// <summary>
        ///     Creates a deep copy of this object
        /// </summary>
        /// <returns>object</returns>
        public override object Clone() => base.Clone();

        /// <summary>
        ///     Copies all domain related properties from another object to this one.
        /// </summary>
        /// <param name="other">The object to copy from.</param>
        public override void CopyFrom(OlapElement other)
        {
            base.CopyFrom(other);
            // The group fields are copied only when the source is also a measures attribute; other
            // sources leave them unchanged.
            if (other is MeasuresAttributeDimension measureAtt)
            {
                MeasureGroupName = measureAtt.MeasureGroupName;
                MeasureGroupCaption = measureAtt.MeasureGroupCaption;
            }
        }

        public string MeasureGroupName { get; set; }
        public string MeasureGroupCaption { get; set; }
    }
}
