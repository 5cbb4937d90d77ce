/*
 * Describes how an OLAP member is labelled, using a caption type and a separator string that are
 * both opt-in JSON properties, with the type written as its enum name. Static presets and Get hand
 * out freshly configured instances, and Clone and CopyTo duplicate the two settings.
 * ColumnHeaderMacro maps the caption type to a column heading token and builds a macro around a
 * member's unique name.
 */
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Reports.Columns.Headings;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace QuasaRia.Core.Reports.Olap.Captions
{
    [JsonObject(MemberSerialization.OptIn)]
    public class MemberCaption : ICloneable
    {
        /// <summary>
        /// Each preset builds a new instance on every access, so changing one result never affects
        /// later ones. The presets also keep the constructor's " - " separator.
        /// </summary>
        public static MemberCaption CodeAndCaption => new MemberCaption { CaptionType = CaptionType.CodeAndCaption };
        public static MemberCaption Code => new MemberCaption { CaptionType = CaptionType.Code };
        public static MemberCaption Caption => new MemberCaption { CaptionType = CaptionType.Caption };
        
        [JsonProperty, JsonConverter(typeof(StringEnumConverter))]
        public CaptionType CaptionType { get; set; }
        
        [JsonProperty]
        public string CaptionAndDescriptionSeparator { get; set; }

        /// <summary>
        /// Only CaptionType.None counts as empty. This property is not serialized, because only
        /// JsonProperty members are.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                var result = false;
                if (CaptionType == CaptionType.None)
                {
                    result = true;
                }

                return result;
            }
        }

        public MemberCaption()
        {
            CaptionAndDescriptionSeparator = " - ";
        }

        public static MemberCaption Get(CaptionType captionType)
        {
            // Any value other than Code or CodeAndCaption, including None, falls back to the
            // Caption preset.
            var result = Caption;
            if (captionType == CaptionType.Code)
            {
                result = Code;
            }
            else if (captionType == CaptionType.CodeAndCaption)
            {
                result = CodeAndCaption;
            }

            return result;
        }

        /// <summary>
        /// A shallow copy is enough here, since both properties are an enum and an immutable
        /// string.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        public void CopyTo(MemberCaption caption)
        {
            caption.CaptionType = CaptionType;
            caption.CaptionAndDescriptionSeparator = CaptionAndDescriptionSeparator;
        }

		public string ColumnHeaderMacro(Member member)
		{
			var result = ColumnHeadingToken.Caption;
			switch (CaptionType)
			{
				case CaptionType.Code:
					result = ColumnHeadingToken.Name;
					break;
				case CaptionType.Caption:
					result = ColumnHeadingToken.Caption;
					break;
				case CaptionType.CodeAndCaption:
					result = ColumnHeadingToken.NameAndCaption;
					break;
				default:
					// None has no heading token, so an empty caption cannot be turned into a
					// macro.
					throw new NotImplementedException($"Unknown caption type: {CaptionType}");
			}

			// Example: with CaptionType.Code and a member whose UniqueName is [Geo].[US], the
			// result is "{ " + the Name token's text + "([Geo].[US]) }".
			return "{ " + result.GetValueAsText() + "(" + member.UniqueName + ") }";
		}
	}
}
