/*
 * A dimension whose members and attribute dimensions are listed in the catalog XML itself,
 * together with member captions and a security switch. Clone builds on the base clone, then deeply
 * copies the caption object, each attribute dimension and each member, so the copy shares none of
 * those lists with the original. ResetNonPersistables runs the base reset, then passes the same
 * state to every attribute dimension.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using QuasaRia.Core.Catalog.SerializedObjects.Members;

namespace QuasaRia.Core.Catalog.SerializedObjects.Dimensions.Lookups
{
    [XmlRoot(Namespace = "http://www.quasaria.uk/Catalog")]
    [System.Diagnostics.DebuggerDisplay("Name = {Name}, Caption = {Caption}")]
	public class LookupDimension : Dimension, IAllowsDimensionSecurity, IHasMemberCaptions
    {
        /// <summary>
        /// DefaultValue matches the initializer, so true is left out of the XML and restored on
        /// load.
        /// </summary>
        [XmlAttribute(AttributeName = "allowsDimensionSecurity"), DefaultValue(true)]
        public bool AllowsDimensionSecurity { get; set; } = true;
        
        [XmlArray(ElementName = "AttributeDimensions", IsNullable = false)]
        public List<LookupAttributeDimension> AttributeDimensions { get; set; }

        [XmlArray(ElementName = "Members", IsNullable = false)]
        public List<Member> Members { get; set; }

        [XmlElement(IsNullable = false)]
        public MemberCaption MemberCaption { get; set; }

        [XmlIgnore]
        public bool HasMemberCaptions => this.MemberCaption?.HasMemberCaptions ?? false;

        public override object Clone()
        {
	        var dimension = (LookupDimension) base.Clone();

	        // MemberCaption, AttributeDimensions and Members must all be non-null here, or Clone
	        // throws.
	        dimension.MemberCaption = (MemberCaption) this.MemberCaption.Clone();
	        dimension.AttributeDimensions =
		        new List<LookupAttributeDimension>(
			        this.AttributeDimensions.Select(d => d.Clone()).Cast<LookupAttributeDimension>());
	        dimension.Members =
		        new List<Member>(this.Members.Select(m => m.Clone()).Cast<Member>());
			
	        return dimension;
        }

        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
            base.ResetNonPersistables(catalogProvider, state);

            foreach (LookupAttributeDimension d in this.AttributeDimensions)
                d.ResetNonPersistables(catalogProvider, state);
        }
    }
}
