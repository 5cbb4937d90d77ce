/*
 * Identifies the dimension a caption belongs to by its serialized unique name and resolves it back
 * to a dimension through a schema provider. Equality and hashing use only that name.
 */
using Newtonsoft.Json;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Utilities;
using System;
using System.Collections.Generic;

namespace QuasaRia.Core.Olap.Reports.Captions.ElementCaptionKeys;

[JsonObject(MemberSerialization.OptIn)]
public class DimensionCaptionKey : IElementCaptionKey, ICloneable
{
    [JsonProperty]
    public string DimensionUniqueName { get; set; }
    public virtual string Name => this.DimensionUniqueName?.RemoveSquareBrackets();
    public virtual IEnumerable<string> RequiredDimensions => new[] { this.DimensionUniqueName };

    public DimensionCaptionKey(Dimension dimension)
    {
        this.DimensionUniqueName = dimension.UniqueName;
    }

    public DimensionCaptionKey() { }

    public override bool Equals(object obj)
    {
        // The runtime types must match exactly, so a derived member key never equals a plain
        // dimension key.
        if (obj == null || GetType() != obj.GetType())
            return false;

        var other = (DimensionCaptionKey)obj;

        return this.DimensionUniqueName == other.DimensionUniqueName;
    }

    public override int GetHashCode() => HashCodeGenerator.Generate(new string[] { this.DimensionUniqueName }, 1);

    /// <summary>
    /// A memberwise copy, which also copies the fields of a derived key.
    /// </summary>
    public virtual object Clone() => this.MemberwiseClone();

    public virtual OlapElement GetElement(ISchemaProvider schema, string cubeName)
    {
        Contract.RequiresNotNull(schema, nameof(schema));
        Contract.RequiresNotNullOrEmpty(cubeName, nameof(cubeName));

        OlapElement element = null;

        // A null or blank name yields null without asking the schema.
        if (!string.IsNullOrWhiteSpace(this.DimensionUniqueName))
            element = schema.GetDimension(cubeName, this.DimensionUniqueName);

        return element;
    }
}
