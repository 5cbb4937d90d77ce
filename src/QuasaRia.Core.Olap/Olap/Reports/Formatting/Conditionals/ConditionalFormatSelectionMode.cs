/*
 * Kinds of selection a conditional format can rest on: dimension members, values, or both.
 */
namespace QuasaRia.Core.Olap.Reports.Formatting.Conditionals
{
    public enum ConditionalFormatSelectionMode
    {
        SingleDimensionMembers,
        MultipleDimensionMembers,
        WhitespaceMember,
        Values,
        MultipleDimensionMembersAndValues
    }
}
