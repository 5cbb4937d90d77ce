/*
 * Stands in as a placeholder dimension from which the user picks another dimension. Its unique
 * name is the type name and its caption is a fixed text that the Caption setter ignores. Creating
 * a member from it always throws.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using Newtonsoft.Json;
using System;


namespace QuasaRia.Core.Olap.Elements.Dimensions
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class ReplaceMeDimension : Dimension
    {
        [JsonProperty]
        private string caption;

        public override string Caption
        {
            get
            {
                return caption;
            }

            set
            { } //ignore
        }

        public ReplaceMeDimension() : base()
        {
            UniqueName = nameof(ReplaceMeDimension);
            caption = "Pick unlisted Dimension...";
        }

        public override Member CreateNonDatabaseMember(Variant codeValue, Variant captionValue)
        {
            throw new NotImplementedException("The ReplaceMe dimension is a placeholder to enable user selection from bigger lists and cannnot be directly used in a reporting context");
        }
    }
}
