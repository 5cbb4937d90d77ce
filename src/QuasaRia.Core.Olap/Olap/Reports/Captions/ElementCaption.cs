using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Olap.Reports.Captions.ElementCaptionKeys;
using QuasaRia.Core.Serialization.Reports;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace QuasaRia.Core.Olap.Reports.Captions;

/// <summary>
/// A saveable caption for a dimension or member. Only fields marked JsonProperty are serialized.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class ElementCaption : ICloneable, ILibraryObject
{
    [JsonProperty]
    private string caption;
    [JsonProperty]
    private OlapElement element;
    [JsonProperty]
    private IElementCaptionKey elementCaptionKey;
    [JsonProperty]
    private Guid id = Guid.NewGuid();

    public string Caption
    {
        get => this.caption;
        set
        {
            // An empty caption is rejected when set through the property, but the constructors
            // assign the field directly without this check.
            Contract.RequiresNotNullOrEmpty(value, "value");
            this.caption = value;
        }
    }

    /// <remarks>This caption can be for a dimension or a member.</remarks>
    public IElementCaptionKey ElementCaptionKey
    {
        get => this.elementCaptionKey;
        set
        {
            Contract.RequiresNotNull(value, "value");
            this.elementCaptionKey = value;
        }
    }

    /// <summary>Deprecated. Use ElementCaptionKey instead.</summary>
    [Obsolete("Use ElementCaptionKey instead.")]
    public OlapElement Element
    {
        get => this.element;
        set => this.element = value;
    }

    public Guid Id => this.id;

    /// <summary>
    /// The setter ignores assignments; the name always comes from the caption key. It throws if the
    /// key is null.
    /// </summary>
    public string Name
    {
        get => this.elementCaptionKey.Name;
        set {}
    }

    /// <summary>
    /// Returns null when there is no key, unlike Name.
    /// </summary>
    public virtual IEnumerable<string> RequiredDimensions => this.elementCaptionKey?.RequiredDimensions;

    /// <param name="element">The element.</param>
    /// <param name="caption">The caption.</param>
    public ElementCaption(OlapElement element, string caption) :
        this(GenerateElementCaptionKey(element), caption)
    {}

    /// <summary>
    /// This constructor does not have a test to ensure that an element caption key provided results in an element caption for the element specified.
    /// It is intended to be used with deserialization.
    /// </summary>
    /// <param name="elementCaptionKey">The element caption key.</param>
    /// <param name="caption">The caption.</param>
    [JsonConstructor]
    public ElementCaption(IElementCaptionKey elementCaptionKey, string caption)
    {
        this.elementCaptionKey = elementCaptionKey;
        this.caption = caption;
    }

    public object Clone()
    {
        // The shallow copy shares the id with the original; call RegenerateLibraryObjectId for a
        // distinct library object.
        var newElementCaption = (ElementCaption)this.MemberwiseClone();
        // The key is cloned so that changing the copy's key cannot alter the original. This throws
        // if the key is null.
        newElementCaption.ElementCaptionKey = (IElementCaptionKey)this.ElementCaptionKey.Clone();
        return newElementCaption;
    }

    public void RegenerateLibraryObjectId()
    {
        this.id = Guid.NewGuid();
    }

    /// <summary>
    /// Member is tested first; any element other than a member or dimension throws.
    /// </summary>
    public static IElementCaptionKey GenerateElementCaptionKey(OlapElement element)
    {
        if (element is Member member)
        {
            return new MemberElementCaptionKey(member);
        }
        else if (element is Dimension dimension)
        {
            return new DimensionCaptionKey(dimension);
        }
        else
        {
            throw new NotImplementedException("Unknown type: " + element.GetType().FullName);
        }
    }

    public bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
    {
        return true;
    }
}
