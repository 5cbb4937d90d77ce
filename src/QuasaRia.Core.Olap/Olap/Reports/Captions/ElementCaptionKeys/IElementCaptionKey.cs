/*
 * A cloneable, named key that lists the dimensions it needs and resolves to an OlapElement within
 * a named cube of a schema.
 */
using System;
using System.Collections.Generic;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Schema;

namespace QuasaRia.Core.Olap.Reports.Captions.ElementCaptionKeys
{
    public interface IElementCaptionKey : ICloneable
    {
        string Name { get; }
        IEnumerable<string> RequiredDimensions { get; }

        OlapElement GetElement(ISchemaProvider schema, string cubeName);
    }
}
