namespace QuasaRia.Core.Olap.Elements.Members.Calculations
{
    using QuasaRia.Core.Olap.Elements.Dimensions;
    using System;
    using System.Linq;

    /// <summary>
    /// Concrete implementation of a tuple value member.
    /// </summary>
    public class TupleValueMember : CalculationSyntaxMember
    {
        /// <summary>
        /// Allowable tuple value member data types.
        /// </summary>
        private static readonly Type[] allowableTupleValueMemberDimensionDataTypes = new Type[]
        {
            typeof(Decimal),
            typeof(Double),
            typeof(Single),
            typeof(Int32),
            typeof(Int64),
            typeof(Int16)
        };

        /// <summary>
        /// The syntax member static name.
        /// </summary>
        private const string Name = "Value";

        /// <summary>
        /// Initializes a new instance of the <see cref="TupleValueMember"/> class.
        /// </summary>
        /// <param name="dimension">The owning dimension.</param>
        /// <param name="operandKey">The key value to disambiguate expression terms against.</param>
        public TupleValueMember(Dimension dimension, string operandKey) : base(dimension, operandKey, TupleValueMember.Name)
        {
        }

        /// <summary>
        /// Determines if the given DataSourceType for a dimension is allowed to be used with this member type.
        /// </summary>
        /// <param name="dimensionDataSourceType">DataSourceType of the dimension in question.</param>
        /// <returns> true if allowed, otherwise false. </returns>
        public static bool IsAllowedTupleValueMemberDataType(Type dimensionDataSourceType)
        {
            // Matching is by exact type, so nullable numeric types and other numeric types such as
            // byte or UInt32 are not allowed.
            return allowableTupleValueMemberDimensionDataTypes.Contains(dimensionDataSourceType);
        }
    }
}
