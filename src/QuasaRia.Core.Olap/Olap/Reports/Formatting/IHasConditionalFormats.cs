/*
 * Lets an object hold conditional formats: it states which selection modes it allows, creates a
 * format for given dimensions, and replaces its whole set of formats at once.
 */
using System.Collections.Generic;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Reports.Formatting.Conditionals;

namespace QuasaRia.Core.Olap.Reports.Formatting
{
    public interface IHasConditionalFormats
    {
        IEnumerable<ConditionalFormatSelectionMode> AllowedSelectionModes { get; }
        IEnumerable<ConditionalFormat> ConditionalFormats { get; }
        ConditionalFormat CreateConditionalFormat(IEnumerable<Dimension> dimensions);
        void ReplaceConditionalFormats(IEnumerable<ConditionalFormat> conditionalFormats);
    }
}
