/*
 * Wraps a data dimension member around attribute members. A code attribute supplies the code
 * value, a caption attribute supplies the caption, an ordered list of key attributes identifies
 * the member, and injected attributes let it report other attribute values by dimension or name.
 * The unique name is rebuilt from the dimension, code value and key values whenever the code
 * member or key values change. After loading, ResetNonPersistables looks up the live member and
 * copies its state in while keeping the injected attributes. Captions, sorting and search text all
 * combine the code member with the caption member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Reports.Olap.Captions;
using Newtonsoft.Json;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Serialization.Reports;

namespace QuasaRia.Core.Olap.Elements.Members.Data
{
    /// <summary>
    /// Represent a single data member of a DataDimension/AttributeDimension.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class DimensionMember : Member, IHasInjectedAttributes
    {
        #region Public Members

        #region Properties

        /// <summary>
        /// Serialized attribute member whose CodeValue is this member's code value; the CodeValue
        /// setter writes through to it, so it must be assigned before the code value is set.
        /// </summary>
        [JsonProperty]
        AttributeMember codeMember;

        /// <summary>
        /// Both attribute members must be set; a caption counts as distinct only when it comes from
        /// another dimension than the code.
        /// </summary>
        public bool HasCaption
        {
            get
            {
                return CodeMember.Dimension != CaptionMember.Dimension;
            }
        }

        public override Variant CodeValue
        {
            get
            {
                // If no code member is set, this returns a Variant built from null rather than
                // throwing.
                return new Variant(codeMember?.CodeValue);
            }

            set
            {
                codeMember.CodeValue = new Variant(value);
            }
        }

        [JsonProperty]
        AttributeMember captionMember;

        public AttributeMember CodeMember
        {
            get { return codeMember; }
            set
            {
                codeMember = value;
                // Copies the code into the base codeValue field and then rebuilds UniqueName, so
                // Dimension and the current key values must already be in place.
                codeValue = codeMember.CodeValue;
                UpdateUniqueName();
            }
        }

        public AttributeMember CaptionMember
        {
            get { return captionMember; }
            set { captionMember = value; }
        }

        /// <summary>
        /// Not serialized; SetKeyValues replaces the list wholesale rather than editing it in
        /// place.
        /// </summary>
        List<AttributeMember> keyValues = new List<AttributeMember>();

        /// <summary>
        /// Zero or more key values which are used to identify a member.
        /// </summary>
        public ICollection<AttributeMember> KeyValues
        {
            get { return keyValues; }
        }

        [JsonProperty]
        UniqueList<AttributeMember> attributes = new UniqueList<AttributeMember>();

        /// <summary>
        /// Enumerates the attributes injected into the hierarchy such that
        /// a member can return a specific attribute (via AttributeValue when
        /// multiple attributes exist with the same name.)
        /// </summary>
        public IEnumerable<AttributeMember> InjectedAttributes
        {
            get { return attributes; }
        }

        /// <summary>
        /// Builds a new UniqueList on each call: code and caption members first, then key values,
        /// then injected attributes.
        /// </summary>
        public IEnumerable<AttributeMember> AllAttributes
        {
            get
            {
                UniqueList<AttributeMember> list = new UniqueList<AttributeMember>() { CodeMember, CaptionMember };
                list.AddRange(KeyValues);
                list.AddRange(attributes);
                return list;
            }
        }
        #endregion

        #region Operations

        public DimensionMember()
        {

        }
        #endregion

        #endregion

        #region Implement NamedOlapElement

        /// <summary>
        /// Runs only if the base reset succeeds. It first looks the member up directly, then falls
        /// back to a lookup by dimension and code value. It returns false when neither lookup
        /// yields a DimensionMember. The copy keeps the injected attributes already held.
        /// </summary>
        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            var resettable = base.ResetNonPersistables(args);
            if (resettable)
            {
                var olapEventArgs = (OlapResetNonPersistablesEventArgs)args;
                var useAdHocArg = Dimension?.CanCreateNonDataSourceMemberByDefault() ?? false;
                var dm = olapEventArgs.GetMember(this, useAdHocArg);

                resettable = (dm != null) && dm is DimensionMember;
                if (!resettable)
                {
                    dm = olapEventArgs.GetMemberByCode(Dimension, CodeValue, useAdHocArg);
                    resettable = (dm != null) && dm is DimensionMember;
                }

                if (resettable)
                    CopyFrom(dm, false);
            }

            return resettable;
        }

        public override Variant EvaluateMemberCaption(MemberCaption memberCaption)
        {
            // Both attributes are evaluated as codes whatever the requested caption type, because
            // the caption member stores its text as its code value.
            var memberCaptionCode = MemberCaption.Code;
            var code = codeMember.EvaluateMemberCaption(memberCaptionCode);
            var caption = captionMember.EvaluateMemberCaption(memberCaptionCode);

            switch (memberCaption.CaptionType)
            {
                case CaptionType.Code:
                    return code;

                case CaptionType.CodeAndCaption:
                    // For example, code "US", caption "United States" and a separator of " - "
                    // give "US - United States"; a blank caption falls back to "US".
                    if (HasCaption)
                    {
                        string str = caption.GetValueAsString();
                        if (string.IsNullOrWhiteSpace(str))
                            return code;
                        return new Variant(code.GetValueAsString() + memberCaption.CaptionAndDescriptionSeparator + str);
                    }
                    break;
            }

            // Reached for caption-only requests and for CodeAndCaption when the caption shares the
            // code's dimension.
            return new Variant(caption);
        }

        /// <summary>
        /// The caption text is stored as the caption member's code value and also kept in
        /// captionOverride.
        /// </summary>
        public override void SetCaptionOverride(string caption)
        {
            // make sure the caption member exists.
            if (captionMember == null)
                captionMember = (AttributeMember)codeMember.Clone();

            captionMember.CodeValue = new Variant(caption);
            captionOverride = caption;
        }
        #endregion

        #region Implement OlapElement

        /// <summary>
        /// The public copy replaces the injected attributes; ResetNonPersistables uses the private
        /// overload to keep them.
        /// </summary>
        public override void CopyFrom(OlapElement other)
        {
            CopyFrom(other, true);
        }

        #endregion

        #region Protected Implementation

        private void CopyFrom(OlapElement other, bool clearAttributes)
        {
            Contract.RequiresNotNull(other, nameof(other));
            base.CopyFrom(other);
            DimensionMember data = other as DimensionMember;
            if (data != null)
            {
                // Clones are taken so that later edits to this member's attributes do not reach
                // the source member. Each setter below also rebuilds UniqueName.
                CodeMember = (AttributeMember)data.CodeMember.Clone();
                CaptionMember = (AttributeMember)data.CaptionMember.Clone();
                SetKeyValues(data.KeyValues);

                if (clearAttributes)
                {
                    attributes.Clear();
                    // Clears first and then adds a cloned copy of the source list, so the two
                    // members share no list.
                    attributes.AddRange(data.attributes.Clone());
                }
            }
        }

        #endregion

        #region IComparable

        public override int CompareTo(object obj)
        {
            // Ties from the base comparison are broken here, and the type tests are tried in this
            // order, so the first match decides.
            var compareResult = base.CompareTo(obj);
            if (compareResult == 0)
            {
                if (obj is DimensionMember data)
                {
                    // Non-database members keep the base tie. Key values are compared pairwise in
                    // order, stopping at the first difference; the other member needs at least as
                    // many key values as this one.
                    if (IsDatabaseMember)
                    {
                        compareResult = CaptionMember.CompareTo(data.CaptionMember);
                        if (compareResult == 0)
                        {
                            for (int i = 0; compareResult == 0 && i < keyValues.Count; ++i)
                            {
                                var thisKeyValue = keyValues[i];
                                var thatKeyValue = data.keyValues[i];
                                compareResult = thisKeyValue.CompareTo(thatKeyValue);
                            }
                        }
                    }
                }
                else if (obj is CalculatedMember calculatedMember)
                {
                    return CodeValue.CompareTo(calculatedMember.CodeValue);
                }
                else if (obj is IHasCaption hasCaption)
                {
                    return EvaluateMemberCaption().GetValueAsString().CompareTo(hasCaption.Caption);
                }
                else if (obj is Member member)
                {
                    compareResult = EvaluateMemberCaption().CompareTo(member.EvaluateMemberCaption());
                }
                else if (obj == null)
                {
                    // A null operand sorts before this member.
                    compareResult = 1;
                }
                else
                    throw new InvalidOperationException(string.Format("Cannot compare {0} to {1}.", this.UniqueName, obj));
            }
            return compareResult;
        }
        #endregion

        #region DimensionMember

        public void SetKeyValues(IEnumerable<AttributeMember> keyValues)
        {
            Contract.RequiresNotNull(keyValues, nameof(keyValues));
            this.keyValues = new List<AttributeMember>(keyValues);
            UpdateUniqueName();
        }

        /// <summary>
        /// Selections are made on the code attribute rather than on this wrapper.
        /// </summary>
        public override Member SelectionMember()
        {
            return CodeMember;
        }

        /// <summary>
        /// Storage uses this member plus every attribute member returned by AllAttributes.
        /// </summary>
        public override IEnumerable<Member> StorageMembers()
        {
            UniqueList<Member> outMembers = new UniqueList<Member>() { this };
            outMembers.AddRange(AllAttributes);
            return outMembers;
        }

        public AttributeMember AttributeValue(AttributeDimension dimension)
        {
            Contract.RequiresNotNull(dimension, nameof(dimension));
            // Searches injected attributes only and returns null when none belongs to the given
            // dimension.
            return attributes.FirstOrDefault(a => a.Dimension == dimension);
        }

        public AttributeMember AttributeValue(string attributeName)
        {
            Contract.RequiresNotNullOrEmpty(attributeName, nameof(attributeName));
            // Matches the plain name derived from each attribute dimension's unique name, ignoring
            // case.
            return attributes.FirstOrDefault(a => NameUtils.ToName(a.Dimension.UniqueName).Equals(attributeName, StringComparison.OrdinalIgnoreCase));
        }

        public void SetAttributeValues(IEnumerable<AttributeMember> members)
        {
            // Appends to the existing attributes; nothing is cleared first.
            this.attributes.AddRange(members);
        }

        public override bool ContainsSearchText(string searchText)
        {
            var codeIsNumeric = CodeValue.IsNumberType;

            string valueToSearch = CodeValue.ToString().ToLower();

            searchText = searchText.ToLower();

            bool containsSearchText;
            // Numeric codes match only by prefix and text codes by substring: searching "12" finds
            // code 123 but not 312, while text code "A12B" matches.
            if (codeIsNumeric)
                containsSearchText = valueToSearch.StartsWith(searchText);
            else
                containsSearchText = valueToSearch.Contains(searchText);

            // A distinct caption is searched as well, ignoring case, when the code does not match.
            if (!containsSearchText && HasCaption)
                containsSearchText = CaptionMember.CodeValue.GetValueAsString()?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0;

            return containsSearchText;
        }

        /// <summary>
        /// Sets the unique name based on the current dimension and argument.
        /// </summary>
        private void UpdateUniqueName()
        {
            // Data dimensions fold the key values into the name, so members that share a code but
            // differ in keys get different unique names.
            if (Dimension is DataDimension dim)
                this.UniqueName = dim.CreateChildUniqueName(CodeValue, KeyValues);
            else
                this.UniqueName = Dimension.CreateChildUniqueName(CodeValue);
        }
        #endregion
    }
}
