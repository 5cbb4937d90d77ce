/*
 * Represents a spacer column whose caption is fixed and whose unique name gets a random
 * four-character suffix on construction. Any member request returns the whitespace member for this
 * dimension.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Helpers;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Elements.Dimensions
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class WhitespaceDimension : Dimension
    {
        public override string Caption
        {
            get
            {
                return "Whitespace Column";
            }
            set { } // do nothing - read-only
        }

        public WhitespaceDimension()
        {
            // The random suffix keeps separate whitespace columns from sharing one unique name.
            UniqueName = $"WhitespaceColumn_{StringHelpers.RandomString(4)}";
        }

        public override Member CreateNonDatabaseMember(Variant codeValue, Variant captionValue)
        {
            // Both code and caption values are ignored.
            return WhitespaceMember.Get(this);
        }
    }
}
