namespace QuasaRia.Core.Olap.Elements.Members.Data.Values.Dates
{
    using QuasaRia.Core.Contracts;
    using QuasaRia.Core.Data;
    using QuasaRia.Core.Olap.Elements.Dimensions;
    using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
    using Newtonsoft.Json;
    using System;

    /// <summary>
    /// Provides an Today member for the Date/Time dimension only.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TodayMember : DateVariableMember
    {
        /// <summary>
        /// The name of the member used in QuasaRia logic.
        /// </summary>
        public const string MemberName = "<Today>";

        /// <summary>
        /// Gets or sets the member's value.
        /// </summary>
        public override DateTime Value
        {
            // The value is read from the local clock on every call, with the time removed, so it
            // can change across midnight.
            get { return DateTime.Now.Date; }
            // Writing the value always throws, including through UpdateVariableValue in the base
            // class when a matching variable arrives.
            set { throw new InvalidOperationException("TodayMember is a constant, it cannot be modified."); }
        }

        /// <summary>
        /// Initializes a new instance of <see cref="TodayMember"/>.
        /// </summary>
        /// <param name="dimension">The DateTime dimension that owns this member.</param>
        [JsonConstructor]
        public TodayMember(Dimension dimension)
            : base(dimension, MemberName)
        {
        }

        /// <summary>
        /// Indicates whether the <paramref name="name"/> passed in is a TodayMember member, whether the name is translated or not.
        /// </summary>
        /// <param name="name">The name to check.</param>
        /// <returns>True if the <paramref name="name"/> is a TodayMember member.</returns>
        public static bool IsTodayMember(string name)
        {
            Contract.RequiresNotNullOrEmpty(name, "name");

            return string.Equals(name, MemberName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets a member of the dimension that holds the current value of this member.
        /// </summary>
        /// <returns>The member to use in a selection.</returns>
        public override Member SelectionMember()
        {
            // Builds an ordinary attribute member for today's date so selections query a real
            // date.
            return ((AttributeDimension)this.Dimension).CreateMember<AttributeMember>(new Variant(this.Value));
        }
    }
}
