using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Catalog;

namespace QuasaRia.Core.Olap.Elements.Dimensions.Lookups
{
    /// <summary>
    /// Type of dimension used for business data
    /// 
    /// Lookup dimensions have a list of possible member values and captions and any number of attributes.
    /// </summary>
    public class LookupDimension : Dimension, IHasAttributes, IDimensionHasCodeAndCaption
    {
        /// <summary>
        /// Stores the members in a dictionary keyed by the CodeValue
        /// This is used to access members quickly during data operations.
        /// </summary>
        private Dictionary<Variant, DimensionMember> membersByCodeValue = new Dictionary<Variant, DimensionMember>();

        /// <summary>
        /// User-defined Attributes
        /// </summary>,
        private IEnumerable<AttributeDimension> attributes = Enumerable.Empty<AttributeDimension>();

        /// <summary>
        /// Dictionary used to quickly look up an attribute by its unique name.
        /// This must be updated if you change the list of attributes.
        /// </summary>
        private Dictionary<string, AttributeDimension> attributesByUniqueName;

        /// <summary>
        /// User-defined and system attribute collection
        /// </summary>
        public IEnumerable<AttributeDimension> Attributes
        {
            get { return attributes; }
            set
            {
                // Every assignment rebuilds the unique-name lookup, so AttributeByUniqueName stays
                // in step with the list.
                attributes = value;
                AttributesUpdated();
            }
        }

        /// <summary>
        /// Defines the column used for looking up this dimension.
        /// </summary>
        public LookupAttributeDimension CodeAttributeDimension { get; set; }

        /// <summary>
        /// Provides a friendly name for the members of this dimension.
        /// </summary>
        public LookupAttributeDimension CaptionAttributeDimension { get; set; }

        /// <summary>
        /// True if the dimension has a caption column defined.
        /// </summary>
        public bool HasCaptions
        {
            // Compares references. When the caption attribute is the same object as the code
            // attribute, there is no separate caption column.
            get { return CodeAttributeDimension != CaptionAttributeDimension; }
        }

        /// <summary>
        /// The members of the dimension
        /// </summary>
        public IEnumerable<DimensionMember> Members
        {
            get { return membersByCodeValue.Values; }
        }

        /// <summary>
        /// Sets the members of the dimension
        /// </summary>
        /// <param name="members"></param>
        public void SetMembers(IEnumerable<DimensionMember> members)
        {
            // Replaces all members, including any unknown-code members created earlier by
            // GetMemberByCodeValue.
            membersByCodeValue.Clear();

            foreach (var member in members)
            {
                member.Dimension = this;
                // Members are keyed by code value. If two members share a code, the later one
                // silently replaces the earlier one.
                membersByCodeValue[member.CodeMember.CodeValue] = member;
            }
        }

        /// <summary>
        /// Copies the attributes and members of another lookup dimension
        /// </summary>
        /// <param name="other"></param>
        public override void CopyFrom(OlapElement other)
        {
            // Fails early when the source has no code or caption attribute, because those
            // references are copied below and later used to build members.
            Contract.RequiresNotNull(other, "other");
            // The source must be a LookupDimension; any other OlapElement fails at this cast.
            LookupDimension otherDimension = (LookupDimension)other;
            Contract.RequiresNotNull(otherDimension.CodeAttributeDimension, "CodeAttributeDimension");
            Contract.RequiresNotNull(otherDimension.CaptionAttributeDimension, "CaptionAttributeDimension");

            // The base copy runs first, and the lookup-specific state is then set on top of it.
            base.CopyFrom(other);

            // The attributes are cloned from the source and re-parented to this dimension, so the
            // source's attributes keep their own parent. Assigning through the property also
            // rebuilds attributesByUniqueName.
            Attributes = new List<AttributeDimension>(otherDimension.Attributes.Select(a => (AttributeDimension)a.Clone()));
            Attributes.ForEach(a => a.ParentDimension = this);

            // Members are cloned too, since SetMembers sets each member's Dimension to this one
            // and the source's members must keep pointing at the source.
            SetMembers(otherDimension.Members.Select(m => m.Clone()).Cast<DimensionMember>());
            CaptionAttributeDimension = otherDimension.CaptionAttributeDimension;
            CodeAttributeDimension = otherDimension.CodeAttributeDimension;
        }

        /// <summary>
        /// Create copy of the dimension
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Attributes, code and caption attributes, and members are each cloned below, so the
            // clone never shares them with this dimension.
            LookupDimension clone = (LookupDimension)base.Clone();
            List<AttributeDimension> attributesClone = new List<AttributeDimension>(Attributes.Count());
            foreach (AttributeDimension attribute in Attributes)
            {
                attributesClone.Add((AttributeDimension)attribute.Clone());
            }
            // Assigned through the property so that the clone's attributesByUniqueName is rebuilt
            // for the cloned attributes.
            clone.Attributes = attributesClone;
            clone.CodeAttributeDimension = (LookupAttributeDimension)CodeAttributeDimension.Clone();
            clone.CaptionAttributeDimension = (LookupAttributeDimension)CaptionAttributeDimension.Clone();
            // A fresh dictionary, so that filling the clone's members can never change this
            // dimension's members.
            clone.membersByCodeValue = new Dictionary<Variant, DimensionMember>();
            IEnumerable<DimensionMember> membersClone = membersByCodeValue.Values.Select(m => m.Clone()).Cast<DimensionMember>();
            // SetMembers points each cloned member's Dimension at the clone.
            clone.SetMembers(membersClone);

            return clone;
        }

        /// <summary>
        /// Gets the attribute for the given column name
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public AttributeDimension Attribute(string columnName)
        {
            Contract.RequiresNotNullOrEmpty(columnName, "columnName");
            // Column names match case-insensitively, so "Amount" and "AMOUNT" count as the same
            // column.
            var attributes = Attributes.Where(a => a.ColumnName.Equals(columnName, StringComparison.OrdinalIgnoreCase));

            // An ambiguous column is a catalog error rather than a silent first match. No match at
            // all returns null.
            if (attributes.Count() > 1)
            {
                throw new CatalogValidationException("More than one table in the data dimension contains the column '" + columnName +
                    "', please adjust the catalog so the columns in the data dimension are unique.");
            }

            return attributes.FirstOrDefault();
        }

        /// <summary>
        /// Gets an attribute by the unique name.
        /// </summary>
        /// <param name="uniqueName">Represents the UniqueName of an attribute.</param>
        /// <returns>The attribute represented by the unique name</returns>
        public AttributeDimension AttributeByUniqueName(string uniqueName)
        {
            // The dictionary is only built by AttributesUpdated, which the Attributes setter
            // calls. Until then this precondition fails.
            Contract.RequiresNotNull(attributesByUniqueName, "attributesByUniqueName is null because AttributesUpdated has not been called.");
            AttributeDimension result;
            // Unique names match case-insensitively. An unknown name returns null.
            attributesByUniqueName.TryGetValue(uniqueName, out result);
            return result;
        }

        /// <summary>
        /// Creates a non-database member by the given code and caption.
        /// </summary>
        /// <param name="codeValue"></param>
        /// <param name="captionValue"></param>
        /// <returns></returns>
        public override Members.Member CreateNonDatabaseMember(Variant codeValue, Variant captionValue)
        {
            return new DimensionMember()
            {
                UniqueName = CreateChildUniqueName(codeValue.GetValueAsString()),
                Dimension = this,
                IsDatabaseMember = false,
                CodeMember = CodeAttributeDimension.CreateMember(codeValue),
                CaptionMember = CaptionAttributeDimension.CreateMember(captionValue)
            };
        }

        /// <summary>
        /// Gets a member by the given code value. If the value doesn't exist, it returns the Unknown value.
        /// </summary>
        /// <param name="codeValue"></param>
        /// <returns></returns>
        public DimensionMember GetMemberByCodeValue(Variant codeValue)
        {
            DimensionMember result;
            // A code that is not yet known gets a member built on the fly. For example, code 42
            // gets the caption "42 - Unknown code".
            membersByCodeValue.TryGetValue(codeValue, out result);
            if (result == null)
            {
                // create a new member on the fly
                Variant captionValue = new Variant(codeValue.GetValueAsString() + " - Unknown code");
                result = (DimensionMember)CreateNonDatabaseMember(codeValue, captionValue);
                // The made-up member is cached and appears in Members. Repeated lookups of the
                // same code therefore return the same instance.
                membersByCodeValue[codeValue] = result;
            }

            return result;
        }

        /// <summary>
        /// Override for the SelectionDimension to return the CodeAttributeDimension
        /// </summary>
        /// <returns></returns>
        public override Dimension SelectionDimension()
        {
            return CodeAttributeDimension;
        }

        /// <summary>
        /// Override to return a unique list of dimensions required for storage queries
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<Dimension> StorageDimensions()
        {
            // UniqueList drops duplicates. This dimension always comes first, followed by its
            // attributes.
            UniqueList<Dimension> result = new UniqueList<Dimension>() { this };
            result.AddRange(Attributes);
            return result;
        }

        #region Methods

        /// <summary>
        /// Build the attributesByUniqueName dictionary
        /// </summary>
        public void AttributesUpdated()
        {
            // Keys are compared case-insensitively across cultures.
            attributesByUniqueName = this.Attributes.ToUniqueDictionary(dim => dim.UniqueName,
                StringComparer.InvariantCultureIgnoreCase);
        }

        #endregion
    }
}
