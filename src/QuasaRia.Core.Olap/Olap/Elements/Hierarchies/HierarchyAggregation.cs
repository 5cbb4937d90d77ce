using System.ComponentModel;

namespace QuasaRia.Core.Olap.Elements.Hierarchies
{
    public enum HierarchyAggregation
    {
        /// <summary>
        /// Each value equals the character code of its operator symbol, so a stored value of 43 is
        /// the plus sign.
        /// </summary>
        [Description("None")]
        DoNotAggregate = 32, // 32 is the ASCII space character, like the intended behavior of this value
        [Description("Add")]
        Plus = 43, // ASCII '+'
        [Description("Subtract")]
        Minus = 45, // ASCII '-'
        [Description("Multiply")]
        Multiply = 42, // ASCII '*'
        [Description("Divide")]
        Divide = 47, // ASCII '/'
    }
}
