namespace QuasaRia.Core.Olap.Elements.Members.Calculations
{
    using Newtonsoft.Json;

    /// <summary>
    /// Provides a member that represents a calculation that is attached to the axis of a report.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CalculatedDimensionMember : Member
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CalculatedDimensionMember"/> class.
        /// </summary>
        public CalculatedDimensionMember()
            : base()
        {
        }
    } 
}
