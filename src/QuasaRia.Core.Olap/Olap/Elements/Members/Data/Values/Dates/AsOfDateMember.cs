namespace QuasaRia.Core.Olap.Elements.Members.Data.Values.Dates
{
    using QuasaRia.Core.Contracts;
    using QuasaRia.Core.Data;
    using QuasaRia.Core.Olap.Elements.Dimensions;
    using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
    using QuasaRia.Core.Olap.Elements.Members.Variables;
    using Newtonsoft.Json;
    using System;

    /// <summary>
    /// Provides an AsOfDate member for the Date/Time dimension only.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class AsOfDateMember : DateVariableMember
    {
        /// <summary>
        /// The name of the member used in QuasaRia logic.
        /// </summary>
        public const string MemberName = "<AsOfDate>";

        /// <summary>
        /// Initializes a new instance of <see cref="AsOfDateMember"/>.
        /// </summary>
        /// <param name="dimension">The DateTime dimension that owns this member.</param>
        [JsonConstructor]
        public AsOfDateMember(Dimension dimension)
            : base(dimension, MemberName)
        {
        }

        /// <summary>
        /// Indicates whether the <paramref name="name"/> passed in is an AsOfDate member, whether the name is translated or not.
        /// </summary>
        /// <param name="name">The name to check.</param>
        /// <returns>True if the <paramref name="name"/> is an AsOfDate member.</returns>
        public static bool IsAsOfDateMember(string name)
        {
            // Matching ignores case; null or empty names fail the contract.
            Contract.RequiresNotNullOrEmpty(name, "name");

            return string.Equals(name, MemberName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Give this member a chance to update its value from a variable matching its unique name.
        /// </summary>
        /// <param name="variable">The variable to take the value from.</param>
        /// <returns>Always false.</returns>
        public override bool UpdateVariableValue(IVariableMember variable)
        {
            var result = false;
            // Only an AsOfDateVariableMember supplies a value here, and its unique name is not
            // checked; any other variable leaves the value unchanged.
            var asOfDateMember = variable as AsOfDateVariableMember;
            if (asOfDateMember != null)
            {
                this.Value = asOfDateMember.AsOfDate;
            }

            // Always false, even when the value was updated.
            return result;
        }

        /// <summary>
        /// Gets a member of the dimension that holds the current value of this member.
        /// </summary>
        /// <returns>The member to use in a selection.</returns>
        public override Member SelectionMember()
        {
            // The selection uses a normal attribute member built from the current date, so the
            // query sees a real date rather than "<AsOfDate>".
            return ((AttributeDimension)this.Dimension).CreateMember<AttributeMember>(new Variant(this.Value));
        }
    }
}
