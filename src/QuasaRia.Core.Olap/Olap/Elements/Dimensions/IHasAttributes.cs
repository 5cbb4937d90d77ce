/*
 * Exposes a dimension's attribute dimensions, settable as a whole and looked up singly by column
 * name or unique name.
 */
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;

using System.Collections.Generic;

namespace QuasaRia.Core.Olap.Elements.Dimensions
{
    public interface IHasAttributes
    {
        IEnumerable<AttributeDimension> Attributes { get; set; }

        AttributeDimension Attribute(string columnName);

        AttributeDimension AttributeByUniqueName(string uniqueName);
        
    }
}
