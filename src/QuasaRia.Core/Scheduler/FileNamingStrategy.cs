/*
 * Choices for naming a generated file, each tagged with a DescriptionAttribute that gives its
 * display text.
 */
using System.ComponentModel;

namespace QuasaRia.Core.Scheduler
{
    public enum FileNamingStrategy
    {
        /// <summary>
        /// No values are explicit, so ItemName is 0 and each later member counts up by one.
        /// </summary>
        [Description("Name")]
        ItemName,
        [Description("Name and unique number appended")]
        AppendIncrementingNumber,
        [Description("Name and date appended")]
        AppendDate,
        [Description("Name and date with time appended")]
        AppendDateTime,
    }
}
