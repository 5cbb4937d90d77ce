using QuasaRia.Core.Olap.Elements.Members.Data.Values;

using System.Collections.Generic;

namespace QuasaRia.Core.Olap.Elements.Dimensions.Attributes
{
    /// <summary>
    /// Denotes a dimension whose values should be added to the value lookup performed sometimes
    ///  by the dimension members editor, attributes table editor etc
    /// </summary>
    public interface IDimensionHasMetadataLookup : IDimensionHasCodeAndCaption
    {
        /// <summary>
        /// Lets the lookup load members once and mark them as loaded.
        /// </summary>
        bool MembersLoaded { get; set; }
        /// <summary>
        /// Members added to the value lookup of editors.
        /// </summary>
        IEnumerable<MetadataLookupAttributeMember> Members { get; }
    }
}
