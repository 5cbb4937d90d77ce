/*
 * Extends the dimension key to identify a member caption. The member's unique name drives the
 * schema lookup and the required dimensions, while its selection member's unique name drives
 * equality, hashing and the display name.
 */
using Newtonsoft.Json;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Utilities;
using System.Collections.Generic;

namespace QuasaRia.Core.Olap.Reports.Captions.ElementCaptionKeys;

[JsonObject(MemberSerialization.OptIn)]
public class MemberElementCaptionKey : DimensionCaptionKey
{
    [JsonProperty]
    public string MemberUniqueName { get; set; }
    [JsonProperty]
    public string SelectionMemberUniqueName { get; set; }
    public override string Name => this.BuildName();
    public override IEnumerable<string> RequiredDimensions => new[] { this.MemberUniqueName.ToDimensionUniqueName() };

    public MemberElementCaptionKey(Member member) : base(member.Dimension)
    {
        this.MemberUniqueName = member.UniqueName;
        this.SelectionMemberUniqueName = member.SelectionMember().UniqueName;
    }

    public MemberElementCaptionKey() { }

    public override bool Equals(object obj)
    {
        // The base check covers the runtime type and the dimension name. After it only
        // SelectionMemberUniqueName is compared, so keys for members that share a selection member
        // are equal.
        var equal = base.Equals(obj);

        if (equal)
        {
            var other = (MemberElementCaptionKey)obj;
            equal = this.SelectionMemberUniqueName == other.SelectionMemberUniqueName;
        }

        return equal;
    }

    /// <summary>
    /// Seeding with the base hash keeps the hash in step with Equals.
    /// </summary>
    public override int GetHashCode() => HashCodeGenerator.Generate(new string[] { this.SelectionMemberUniqueName }, base.GetHashCode());

    public override OlapElement GetElement(ISchemaProvider schema, string cubeName)
    {
        Contract.RequiresNotNull(schema, nameof(schema));
        Contract.RequiresNotNullOrEmpty(cubeName, nameof(cubeName));

        OlapElement element = null;

        if (!string.IsNullOrWhiteSpace(this.MemberUniqueName))
            element = schema.GetMember(cubeName, this.MemberUniqueName, true);

        return element;
    }

    public string BuildName()
    {
        // need to find first '.' in SelectionMemberUniqueName --- because SelectionMemberUniqueName may not be on first level
        var index = this.SelectionMemberUniqueName.IndexOf('.');

        // Example: "[Region].[All].[East]" has its first '.' at index 8, so the prefix is
        // "[Region]", which is stripped to "Region" and followed by a dot and the ToName result.
        return this.SelectionMemberUniqueName.Substring(0, index).RemoveSquareBrackets() + "." + this.SelectionMemberUniqueName.ToName();
    }
}
